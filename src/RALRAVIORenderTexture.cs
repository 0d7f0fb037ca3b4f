using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Temporary render textures for the RalraVio image effects: GetTemporary hands out a free
/// texture of the size and depth asked for (making one when none is free) and ReleaseTemporary
/// gives it back for the next frame's use.
/// </summary>
public static class RALRAVIORenderTexture
{
	private static readonly List<RenderTexture> _free = new List<RenderTexture>();

	public static RenderTexture GetTemporary(int width, int height, int depth)
	{
		for (int i = 0; i < _free.Count; i++)
		{
			RenderTexture candidate = _free[i];
			if (candidate != null && candidate.width == width && candidate.height == height && candidate.depth == depth)
			{
				_free.RemoveAt(i);
				return candidate;
			}
		}
		return new RenderTexture(width, height, depth);
	}

	public static void ReleaseTemporary(RenderTexture texture)
	{
		if (texture != null && !_free.Contains(texture))
		{
			_free.Add(texture);
		}
	}
}
