// Stand-in for NGUI's UITweener (NGUI UI library stand-in): the base of the tweens. While enabled it moves a factor
// from 0 to 1 (or back) over duration seconds of game time (Time.deltaTime), after delay seconds, and the
// concrete tween applies the factor to its value. Once stops at the end; Loop starts over; PingPong turns around.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;

	private bool mStarted;
	private float mDelayLeft;
	private float mAmountPerDelta = 1000f;
	private float mFactor;

	/// <summary>
	/// How far the tween has gone, 0 to 1.
	/// </summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// Factor change per second; negative while playing in reverse.
	/// </summary>
	public float amountPerDelta
	{
		get
		{
			if (mAmountPerDelta != 0f && duration > 0f && Mathf.Abs(mAmountPerDelta) != 1f / duration)
			{
				mAmountPerDelta = Mathf.Abs(1f / duration) * (mAmountPerDelta < 0f ? -1f : 1f);
			}
			return duration > 0f ? mAmountPerDelta : (mAmountPerDelta < 0f ? -1000f : 1000f);
		}
	}

	protected void Update()
	{
		float delta = Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
			// The first frame only starts the clock.
			delta = 0f;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f)
			{
				return;
			}
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}

		float step = amountPerDelta;
		mFactor += step * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
			else if (mFactor < 0f)
			{
				mFactor += 1f + Mathf.Floor(-mFactor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	/// <summary>
	/// Applies the value at factor (0 = from, 1 = to).
	/// </summary>
	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	/// <summary>
	/// Plays from where the tween is towards its end.
	/// </summary>
	public void PlayForward()
	{
		Play(true);
	}

	protected void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward)
		{
			mAmountPerDelta = -mAmountPerDelta;
		}
		enabled = true;
		Update();
	}

	/// <summary>
	/// Puts the tween back at its start (its end when playing in reverse), with the delay to wait again.
	/// </summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>
	/// Starts a tween of type T on go that runs once over duration seconds from its start.
	/// </summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}
