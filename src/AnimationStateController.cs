using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a building's state animations (see AnimationStateControllerBase) from the clips listed
/// on it, on the Animation of its model.
/// </summary>
public class AnimationStateController : AnimationStateControllerBase
{
	public List<AnimationStateClip> animationStateClips = new List<AnimationStateClip>();

	protected override List<AnimationStateClip> AnimationStateClips
	{
		get { return animationStateClips; }
	}
}
