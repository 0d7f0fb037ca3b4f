using System;

/// <summary>
/// One clip baked into a GPU-skinned mesh: its name and the first and last baked frames.
/// </summary>
[Serializable]
public class GPUAnimationInfo
{
	public string animName;
	public int beginFrame;
	public int endFrame;
}
