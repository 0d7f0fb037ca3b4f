using UnityEngine;

/// <summary>
/// The feedback shown where the city is touched; EntityTouchController holds one. Nothing of it
/// is used in this build beyond being assignable.
/// </summary>
public class TouchInteractionFeedback : MonoBehaviour
{
}
