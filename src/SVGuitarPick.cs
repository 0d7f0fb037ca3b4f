using System;
using UnityEngine;

/// <summary>
/// A pick: the marker that floats over a building or peep on the UI and is tapped to act on it.
/// NGUI's OnClick on it raises ClickHandler, unless pick clicking is switched off in
/// SVGuitarPickManager. With autoAnimate it pops in (grows from nothing to unit scale) each time it
/// is shown.
/// </summary>
public class SVGuitarPick : MonoBehaviour
{
	private const float POP_IN_SECONDS = 0.25f;

	public bool autoAnimate = true;

	public event Action ClickHandler;

	/// <summary>A pick that polls (UnifiedPick) destroys itself at its next poll once this is set.</summary>
	protected bool _shouldDestroy;

	private ZTween.Sequence _popIn;

	protected virtual void Start()
	{
	}

	protected virtual void OnEnable()
	{
		if (autoAnimate)
		{
			if (_popIn != null)
			{
				_popIn.Reset();
			}
			// Picks are made at unit scale in the pick panel, and grow back to it.
			transform.localScale = Vector3.one * 0.01f;
			_popIn = ZTween.ScaleTo(gameObject, Vector3.one, POP_IN_SECONDS, ZTween.Ease.EaseOutBack);
		}
	}

	protected virtual void OnDestroy()
	{
		if (_popIn != null)
		{
			_popIn.Reset();
			_popIn = null;
		}
	}

	protected virtual void OnClick()
	{
		SVGuitarPickManager manager = SVGuitarPickManager.Instance;
		if (manager != null && !manager.PickClickingEnabled)
		{
			return;
		}
		if (ClickHandler != null)
		{
			ClickHandler();
		}
	}

	/// <summary>
	/// Shows the named icon on the pick's icon sprite (the child sprite named "Icon", else the
	/// first sprite in it).
	/// </summary>
	public void SetItemIcon(string iconName)
	{
		if (string.IsNullOrEmpty(iconName))
		{
			return;
		}
		UISprite icon = null;
		foreach (UISprite sprite in GetComponentsInChildren<UISprite>(true))
		{
			if (icon == null || sprite.name == "Icon")
			{
				icon = sprite;
				if (sprite.name == "Icon")
				{
					break;
				}
			}
		}
		if (!UIHelper.SetIcon(icon, iconName))
		{
			Debug.LogWarning("SVGuitarPick: no icon " + iconName + " for " + name);
		}
	}
}
