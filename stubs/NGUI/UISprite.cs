// Stand-in for NGUI's UISprite (NGUI UI library stand-in): a widget that shows the sprite spriteName from atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] private UIAtlas mAtlas;
	[SerializeField] private string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	/// <summary>
	/// True when the atlas holds the named sprite.
	/// </summary>
	public bool isValid
	{
		get { return GetAtlasSprite() != null; }
	}

	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}

	/// <summary>
	/// Sizes the widget to the sprite's own pixel size, then snaps it to whole pixels.
	/// </summary>
	public override void MakePixelPerfect()
	{
		UISpriteData sp = GetAtlasSprite();
		if (sp != null && sp.width > 0 && sp.height > 0)
		{
			SetDimensions(sp.width, sp.height);
		}
		base.MakePixelPerfect();
	}
}
