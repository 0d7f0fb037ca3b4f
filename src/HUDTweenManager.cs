using System.Collections.Generic;

/// <summary>
/// Moves HUD elements off screen while dialogs are up. Each RaiseTween of a type is counted on a
/// stack; the HUDTweens of that type hide on the first and come back when the last one is reset.
/// While tweeningEnabled is off, raises and resets are ignored.
/// </summary>
public static class HUDTweenManager
{
	public delegate void HUDTweenHandler(HUDTweenType type);

	public static bool tweeningEnabled = true;

	/// <summary>
	/// Raised when a type's elements should hide.
	/// </summary>
	public static event HUDTweenHandler TweenRaised;

	/// <summary>
	/// Raised when a type's elements should come back.
	/// </summary>
	public static event HUDTweenHandler ResetRaised;

	private static readonly List<HUDTweenType> _stack = new List<HUDTweenType>();

	/// <summary>
	/// Whether elements of that type are hidden now.
	/// </summary>
	public static bool IsOnStack(HUDTweenType type)
	{
		return _stack.Contains(type);
	}

	public static void RaiseTween(HUDTweenType type)
	{
		if (!tweeningEnabled)
		{
			return;
		}
		bool wasHidden = _stack.Contains(type);
		_stack.Add(type);
		if (!wasHidden && TweenRaised != null)
		{
			TweenRaised(type);
		}
	}

	public static void RaiseTweenIfNotOnStack(HUDTweenType type)
	{
		if (!_stack.Contains(type))
		{
			RaiseTween(type);
		}
	}

	public static void RaiseReset(HUDTweenType type)
	{
		if (!tweeningEnabled)
		{
			return;
		}
		_stack.Remove(type);
		if (!_stack.Contains(type) && ResetRaised != null)
		{
			ResetRaised(type);
		}
	}
}
