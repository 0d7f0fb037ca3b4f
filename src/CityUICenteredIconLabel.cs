using UnityEngine;

/// <summary>
/// The layout also runs in the editor.
/// </summary>
[ExecuteInEditMode]
public class CityUICenteredIconLabel : MonoBehaviour 
{
	// References to the content components we're going manage
	[SerializeField] protected UIWidget _contentContainer 	= null;
	[SerializeField] protected UILabel _textLabel 			= null;
	[SerializeField] protected UISprite _sprite 			= null;

	/// <summary>
	/// Font sizes are tried from index 0 onward while the content overflows, so later entries
	/// should be smaller. CenterContent reads the array length unconditionally, so it must not be
	/// null.
	/// </summary>
	[SerializeField] protected int[] _desiredFontSize		= null;

	[SerializeField] protected bool _anchorContentsToLeft	= false;
	[SerializeField] protected float _padding 				= 3f;
	/// <summary>
	/// For example, a 20 px label gives a 26 px sprite.
	/// </summary>
	[SerializeField] protected float _spriteToTextHeightRatio = 1.3f;
	[SerializeField] protected bool _modifySpriteSize		= true;

	// Set the sprite looked up by spriteName
	public void SetIcon(string spriteName)
	{
		SafeSetIcon(spriteName, _sprite);
	}

	// Set the text of the label
	public void SetText(string text)
	{
		SafeSetText(text, _textLabel);
	}

	// Set the text color of the label
	public void SetTextColor(Color color)
	{
		_textLabel.color = color;
	}
	
	// Set the opacity of the components of the control
	public void SetAlpha(float alpha)
	{
		Color color = _textLabel.color;
		color.a = alpha;
		_textLabel.color = color;

		color = _sprite.color;
		color.a = alpha;
		_sprite.color = color;
	}

	// Show or hide the label control
	public void SetTextShown(bool shown)
	{
		_textLabel.gameObject.SetActive(shown);
	}
	
	// Show or hide the sprite control
	public void SetIconShown(bool shown)
	{
		_sprite.gameObject.SetActive(shown);
	}

	// Simple checks to see if the label/sprite are ready to have it order be enforce
	private bool HasLabel
	{
		get { return _textLabel != null && _textLabel.gameObject.activeSelf && !string.IsNullOrEmpty(_textLabel.text); }
	}
	
	private bool HasSprite
	{
		get { return _sprite != null && _sprite.gameObject.activeSelf && _sprite.isValid; }
	}

	// Set the sprite and label size and place them in the proper position in parent space
	public void CenterContent()
	{
		bool hasSprite = HasSprite;
		bool hasLabel = HasLabel;

		if (hasSprite)
		{
			_sprite.pivot = UIWidget.Pivot.Center;
			if (_modifySpriteSize)
			{
				// Basing the aspect ratio on height makes a later height change scale the width
				// too.
				_sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			}
		}

		int fontIndex = 0;
		if (hasLabel)
		{
			_textLabel.pivot = UIWidget.Pivot.Center;
			_textLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
			// Guards against an empty size list.
			if (fontIndex < _desiredFontSize.Length && fontIndex >= 0)
			{
				_textLabel.fontSize = _desiredFontSize[fontIndex];
			}
			_textLabel.AssumeNaturalSize();
			// Update size of the elements now that we can determine the natural label size
			if (hasSprite && _modifySpriteSize)
			{
				_sprite.height = (int)(_textLabel.height * _spriteToTextHeightRatio);
			}
			else if (!hasSprite)
			{
				// With the label alone, it fills the container width and shrinks its text instead
				// of growing.
				_textLabel.width = _contentContainer.width;
				_textLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
			}
		}

		// Label plus sprite plus padding when both are present, for example 80 + 26 + 3 = 109.
		float fullWidth = 0f;
		if (hasLabel)
		{
			fullWidth += _textLabel.width;
		}
		if (hasSprite)
		{
			fullWidth += _sprite.width;
		}
		if (hasLabel && hasSprite)
		{
			fullWidth += _padding;
		}

		// Downscale font to keep text in bounds of container. Or, they expand the widget size.
		while ((fullWidth > _contentContainer.width || ((hasLabel) && _textLabel.height > _contentContainer.height) ) && 
		        fontIndex < _desiredFontSize.Length - 1)
		{
			fontIndex++;
			_textLabel.fontSize = _desiredFontSize[fontIndex];
			_textLabel.AssumeNaturalSize();
			fullWidth = 0f;
			if (hasLabel)
			{
				fullWidth += _textLabel.width;
			}
			if (hasSprite)
			{
				fullWidth += _sprite.width;
			}
			if (hasLabel && hasSprite)
			{
				fullWidth += _padding;
			}
		}

		// Position the content
		if (hasSprite && hasLabel)
		{
			// If both the label and sprite are active, arrange them side by side
			float spriteHalfWidth = _sprite.width * 0.5f;
			Vector3 localPos = Vector3.zero;
			// When centred, the sprite's left edge sits at -fullWidth/2. With fullWidth 109 and
			// sprite 26, the sprite is at -41.5 and the label is at 14.5.
			localPos.x = _anchorContentsToLeft ? spriteHalfWidth - (_contentContainer.width * 0.5f) : spriteHalfWidth - (fullWidth * 0.5f);
			_sprite.transform.localPosition = localPos;

			float labelHalfWidth = _textLabel.width * 0.5f;
			localPos = Vector3.zero;
			localPos.x = _anchorContentsToLeft ? ((spriteHalfWidth * 2f) + labelHalfWidth + _padding) - (_contentContainer.width * 0.5f) : (fullWidth * 0.5f) - labelHalfWidth;
			_textLabel.transform.localPosition = localPos;
		}
		else
		{
			// Otherwise just align them to the container
			Vector3 localPos = _contentContainer.cachedTransform.position;
			if (hasSprite)
			{
				_sprite.cachedTransform.position = localPos;
			}
			if (hasLabel)
			{
				_textLabel.cachedTransform.position = localPos;
			}
		}
	}
	
	// We can setup the content using these sets to update the controls,
	// safely, regardless of the current state of this control
	private void SafeSetIcon(string spriteName, UISprite sprite)
	{
		if (sprite != null)
		{
			sprite.gameObject.SetActive(true);
			UIHelper.SetIcon(sprite, spriteName);
			sprite.enabled = true;
		}
	}	
	
	private void SafeSetText(string text, UILabel label)
	{
		if (label != null)
		{
			label.gameObject.SetActive(true);
			label.text = text;
		}
	}
}
