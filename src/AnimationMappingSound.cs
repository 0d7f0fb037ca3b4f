using System;

/// <summary>
/// A sound played during a peep animation: when it starts, when it stops (0 for the clip's end)
/// and how long it fades out, in seconds.
/// </summary>
[Serializable]
public class AnimationMappingSound
{
	public string soundName;
	public float delayToStart;
	public float delayToEnd;
	public float fadeTime;
}
