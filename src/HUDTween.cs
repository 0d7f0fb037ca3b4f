using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A HUD element that slides away by hideOffset (local units) while a HUD tween of one of its
/// types is raised, and slides back when it is reset.
/// </summary>
public class HUDTween : MonoBehaviour
{
	public List<HUDTweenType> tweenTypes = new List<HUDTweenType> { HUDTweenType.DisperseAll };
	public Vector3 hideOffset = new Vector3(0f, 200f, 0f);
	public float duration = 0.3f;

	private Vector3 _shownPosition;
	private bool _positionKnown;
	private bool _hidden;
	private ZTween.Sequence _tween;

	private void OnEnable()
	{
		if (!_positionKnown)
		{
			_shownPosition = transform.localPosition;
			_positionKnown = true;
		}
		HUDTweenManager.TweenRaised += OnHideHUD;
		HUDTweenManager.ResetRaised += OnShowHUD;
		foreach (HUDTweenType type in tweenTypes)
		{
			if (HUDTweenManager.IsOnStack(type))
			{
				_hidden = true;
				transform.localPosition = _shownPosition + hideOffset;
				break;
			}
		}
	}

	private void OnDisable()
	{
		HUDTweenManager.TweenRaised -= OnHideHUD;
		HUDTweenManager.ResetRaised -= OnShowHUD;
	}

	/// <summary>
	/// Slides away if it answers to that type.
	/// </summary>
	public void OnHideHUD(HUDTweenType type)
	{
		if (tweenTypes.Contains(type) && !_hidden)
		{
			_hidden = true;
			MoveTo(_shownPosition + hideOffset);
		}
	}

	/// <summary>
	/// Slides back if it answers to that type.
	/// </summary>
	public void OnShowHUD(HUDTweenType type)
	{
		if (tweenTypes.Contains(type) && _hidden)
		{
			_hidden = false;
			MoveTo(_shownPosition);
		}
	}

	private void MoveTo(Vector3 position)
	{
		if (_tween != null)
		{
			_tween.Reset();
		}
		_tween = ZTween.LocalMoveTo(gameObject, position, duration, ZTween.Ease.EaseOutQuad);
	}
}
