using System;
using UnityEngine;

/// <summary>
/// An effect shown during a peep animation: the prefab, the joint it is attached to, and when it
/// starts and stops (0 for the clip's end), in seconds.
/// </summary>
[Serializable]
public class AnimationMappingVFX
{
	public string attachmentJointName;
	public GameObject vfxPrefab;
	public float delayToStart;
	public float delayToEnd;
}
