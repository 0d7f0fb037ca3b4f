using UnityEngine;

/// <summary>
/// Tells whether a trigger's state already holds for the given listening object.
/// </summary>
public delegate bool EventStateDelegate(GameObject gameObject);
