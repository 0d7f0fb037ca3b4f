// Stand-in for NGUI's UIAtlas (NGUI UI library stand-in): a named list of sprites. The art itself is a placeholder;
// the list says which sprite names the atlas holds and how big each is.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField] private List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField] private Material material;

	/// <summary>
	/// The material the atlas's sprites draw with; its main texture is the atlas art.
	/// </summary>
	public Material spriteMaterial
	{
		get { return material; }
		set { material = value; }
	}

	public Texture texture
	{
		get { return material != null ? material.mainTexture : null; }
	}

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set { mSprites = value ?? new List<UISpriteData>(); }
	}

	/// <summary>
	/// The sprite called name, or null when the atlas has none.
	/// </summary>
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		for (int i = 0; i < mSprites.Count; ++i)
		{
			UISpriteData s = mSprites[i];
			if (s != null && s.name == name)
			{
				return s;
			}
		}
		return null;
	}
}
