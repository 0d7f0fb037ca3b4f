using System;
using UnityEngine;

/// <summary>
/// A prop shown during a peep animation: the prefab and the joint it is attached to.
/// </summary>
[Serializable]
public class AnimationMappingProp
{
	public string attachmentJointName;
	public GameObject propPrefab;
}
