using System;
using UnityEngine;

/// <summary>
/// One entry of a building's state animations: the clip played while the building is in any of
/// the given states ((BuildingState)(-1) for any state at all).
/// </summary>
[Serializable]
public class AnimationStateClip
{
	public BuildingState state;
	public AnimationClip clip;
}
