/*
 * Applies an atlas and sprite from icon data to a UISprite and makes it pixel-perfect. When
 * scaleToWidth is set, it restores the original width while keeping the new aspect ratio.
 */
using UnityEngine;

public class SVDialogIconCustomizer : SVDialogComponentCustomizer<SVCustomizableComponentIconData>
{
	[SerializeField] protected UIAtlas _atlas;
	[SerializeField] protected string _spriteName;

	[SerializeField] protected UISprite _iconReference;

	public UIAtlas Atlas
	{
		get { return _atlas; }
	}

	public string SpriteName
	{
		get { return _spriteName; }
	}

	public UISprite IconReference
	{
		get
		{
			// Lazily fills the field from a UISprite on this object. CustomizeFromData reads the
			// field, not this property.
			if (_iconReference == null)
			{
				_iconReference = GetComponent<UISprite>();
			}

			return _iconReference;
		}
	}

	public override void CustomizeFromData(SVCustomizableComponentIconData data)
	{
		if (data != null && _iconReference != null)
		{
			_atlas = data.atlas;
			_spriteName = data.spriteName;

			Transform t = _iconReference.transform;

			float originalScaleX = t.localScale.x;

			_iconReference.atlas = _atlas;
			_iconReference.spriteName = _spriteName;
			_iconReference.MakePixelPerfect();

			if (data.scaleToWidth)
			{
				// Example: original x scale 2, and pixel-perfect gives 40×20, a ratio of 2. The
				// result is 2×1, keeping the sprite's proportions at the old width.
				float originalRatio = t.localScale.x / t.localScale.y;
				Vector3 newScale = new Vector3(originalScaleX, (originalScaleX / originalRatio), 1f);
				t.localScale = newScale;
			}
		}
	}
}

[System.Serializable]
public class SVCustomizableComponentIconData : SVCustomizableComponentData
{
	public UIAtlas atlas;
	public string spriteName;
	public bool scaleToWidth;

	public SVCustomizableComponentIconData() : base()
	{
		this.atlas = null;
		this.spriteName = null;
		// New data defaults to width-preserving scaling.
		this.scaleToWidth = true;
	}

	public SVCustomizableComponentIconData(SVCustomizableComponentIconData source) : base(source)
	{
		this.atlas = source.atlas;
		this.spriteName = source.spriteName;
		this.scaleToWidth = source.scaleToWidth;
	}
}
