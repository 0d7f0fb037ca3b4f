using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a set of UISimpleTweeners together (the listed ones, or every one under this object when
/// the list is empty) and reports when the longest of them has ended.
/// </summary>
public class UISimpleTweenerGroup : MonoBehaviour
{
	public List<UISimpleTweener> tweeners = new List<UISimpleTweener>();

	private ZTween.Sequence _completion;

	private List<UISimpleTweener> Tweeners
	{
		get
		{
			List<UISimpleTweener> list = new List<UISimpleTweener>();
			foreach (UISimpleTweener tweener in (tweeners != null && tweeners.Count > 0) ? tweeners.ToArray() : GetComponentsInChildren<UISimpleTweener>(true))
			{
				if (tweener != null)
				{
					list.Add(tweener);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Seconds until the longest tween ends.
	/// </summary>
	public float AnimationSeconds
	{
		get
		{
			float seconds = 0f;
			foreach (UISimpleTweener tweener in Tweeners)
			{
				seconds = Mathf.Max(seconds, tweener.TotalSeconds);
			}
			return seconds;
		}
	}

	public bool IsAnyTweening
	{
		get
		{
			foreach (UISimpleTweener tweener in Tweeners)
			{
				if (tweener.IsTweening)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Starts every tween from its start; the returned sequence ends (and calls onComplete) after
	/// AnimationSeconds.
	/// </summary>
	public ZTween.Sequence DoTween(Action onComplete = null)
	{
		KillTweens();
		foreach (UISimpleTweener tweener in Tweeners)
		{
			tweener.DoTween();
		}
		_completion = ZTween.CreateSequence();
		_completion.WaitFor(AnimationSeconds, data =>
		{
			if (onComplete != null)
			{
				onComplete();
			}
		});
		return _completion;
	}

	public void KillTweens()
	{
		if (_completion != null)
		{
			_completion.Reset();
			_completion = null;
		}
		foreach (UISimpleTweener tweener in Tweeners)
		{
			tweener.KillTween();
		}
	}

	/// <summary>
	/// Puts every target at its start value.
	/// </summary>
	public void SetupAllTweens()
	{
		foreach (UISimpleTweener tweener in Tweeners)
		{
			tweener.SetupTween();
		}
	}

	public void SetAllTweensToEndState()
	{
		KillTweens();
		foreach (UISimpleTweener tweener in Tweeners)
		{
			tweener.SetToEndState();
		}
	}
}
