// Stand-in for NGUI's UIButtonColor (NGUI UI library stand-in): gives a button's target widget a colour per state
// (normal, hover, pressed, disabled), fading to it over duration seconds; a press turns it pressed and a release
// normal again.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>
	/// The object whose widget changes colour; the button's own object when empty.
	/// </summary>
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	protected Color mDefaultColor = Color.white;
	protected State mState = State.Normal;
	protected bool mInitDone;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>
	/// Whether the button takes touches.
	/// </summary>
	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void Awake()
	{
		if (!mInitDone)
		{
			OnInit();
		}
	}

	/// <summary>
	/// Finds the target and remembers its colour as the normal colour.
	/// </summary>
	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null)
		{
			tweenTarget = gameObject;
		}
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		if (widget != null)
		{
			mDefaultColor = widget.color;
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled)
		{
			SetState(isPressed ? State.Pressed : State.Normal, false);
		}
	}

	/// <summary>
	/// Moves the button to state and fades the target to that state's colour (at once when instant).
	/// </summary>
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone)
		{
			OnInit();
		}
		mState = state;
		Color c;
		switch (state)
		{
			case State.Hover:
				c = hover;
				break;
			case State.Pressed:
				c = pressed;
				break;
			case State.Disabled:
				c = disabledColor;
				break;
			default:
				c = mDefaultColor;
				break;
		}
		if (tweenTarget != null && tweenTarget.GetComponent<UIWidget>() != null)
		{
			TweenColor tc = TweenColor.Begin(tweenTarget, duration, c);
			if (instant && tc != null)
			{
				tc.value = tc.to;
				tc.enabled = false;
			}
		}
	}
}
