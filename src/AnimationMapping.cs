using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One named peep animation: the clips to choose from, a random start delay between minDelay and
/// maxDelay, and the props, sounds and effects that go with it. lastPlayedClip and savedAnimIndex
/// (-1 for none) are kept while the game runs.
/// </summary>
[Serializable]
public class AnimationMapping
{
	public string mappingId;
	public List<AnimationClip> animationClips = new List<AnimationClip>();
	public float minDelay;
	public float maxDelay;
	public bool resumePreviousOnComplete;
	public bool persistRandomSelection;
	public List<AnimationMappingProp> animationProps = new List<AnimationMappingProp>();
	public List<AnimationMappingSound> animationSound = new List<AnimationMappingSound>();
	public List<AnimationMappingVFX> animationVFX = new List<AnimationMappingVFX>();

	[NonSerialized]
	public int lastPlayedClip;

	[NonSerialized]
	public int savedAnimIndex = -1;

	/// <summary>True when index is a position in animationClips.</summary>
	public bool HasAnimAt(int index)
	{
		return animationClips != null && index >= 0 && index < animationClips.Count;
	}
}
