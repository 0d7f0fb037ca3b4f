/*
 * Drives a progress bar and countdown label for an IRushable, tweening the bar linearly from the
 * elapsed fraction to full over the time left and setting Finished when the tween ends. Marking it
 * free plays the scale tween instead, and the label then shows the free-cost text. Disabling the
 * object drops the tween. Enabling it again, or resuming the app, rebuilds the tween from the
 * rushable's current time.
 */
using UnityEngine;

/// <summary>Guitar pick UI element that represents something that can be rushed in time.</summary>
public class GuitarPickRushable : MonoBehaviour
{
	[SerializeField] protected UIProgressBar _progressBar;
	[SerializeField] protected UILabel _timeLabel;
	[SerializeField] protected UISprite _icon;
	[SerializeField] protected TweenScale _tweenScale;

	private IRushable _rushable;
	private float _totalTime;
	private ZTween.Sequence _progressTweener;
	private bool _isFree;

	public bool Finished { get; private set; }

	public void Init(IRushable rushableController)
	{
		_rushable = rushableController;
		_totalTime = _rushable.TotalTime();
		Finished = false;

		if (_isFree)
		{
			StartRushIsFreeTween();
		}
		else
		{
			StartTween();
		}
	}

	public void SetIcon(string spriteName)
	{
		if (_icon != null)
		{
			UIHelper.SetIcon(_icon, spriteName);
		}
	}

	public void SetIsFree()
	{
		_isFree = true;
		StartRushIsFreeTween();
	}

	public bool IsFree()
	{
		return _isFree;
	}

	private void StartRushIsFreeTween(object param = null)
	{
		// Unity's overloaded equality makes this true for a destroyed component, so a late call
		// after destruction does nothing.
		if (this == null)
		{
			return;
		}

		_tweenScale.PlayForward();
	}

	void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			if (_isFree)
			{
				StartRushIsFreeTween();
			}
			else
			{
				StartTween();
			}
		}
	}

	#region Private interface

	private void OnEnable()
	{
		if (_progressTweener == null && _rushable != null)
		{
			Init(_rushable);
		}
	}

	private void OnDisable()
	{
		if (_progressTweener != null)
		{
			_progressTweener.Reset();
			_progressTweener = null;
		}
	}

	private void StartTween()
	{
		if (_progressTweener != null)
		{
			_progressTweener.Reset();
			_progressTweener = null;
		}

		float timeLeft = _rushable.TimeLeft();
		// Taking the larger of time left and total time keeps the elapsed fraction within 0 to 1
		// even when time left exceeds the reported total.
		_totalTime = Mathf.Max(timeLeft, _rushable.TotalTime());

		_progressTweener = ZTween.CreateSequence(true);
		_progressTweener.Custom(gameObject, 1.0f, timeLeft, InitTween, UpdateTween, ZTween.Ease.Linear, 0.0f, EndTween);
	}

	private object InitTween(GameObject go, object to)
	{
		float current_time_left_percent = _rushable.TimeLeft() / _totalTime;
		// The start value is the elapsed fraction. With 30 of 120 seconds left this returns 0.75,
		// and it is clamped so it never drops below 0.
		return Mathf.Max(1.0f - current_time_left_percent, 0.0f);
	}

	private void UpdateTween(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio)
	{
		float fromTimeLeft = (float)from;
		_progressBar.value = Mathf.Lerp(fromTimeLeft, 1.0f, ratio);
		// Converts the bar value back into whole seconds left, rounding up. At value 0.75 with a
		// total of 120, this gives 30.
		int remainingTime = Mathf.CeilToInt((1.0f - _progressBar.value) * _totalTime);

		if (_isFree)
		{
			_timeLabel.text = LocHelper.TDialog("Free_Cost");
		}
		else
		{
			_timeLabel.text = SVTime.SecondsAsFormattedString(remainingTime, 2);
		}

		// Restart the bar if more time has elapsed than when the finish is scheduled (there may be a missed action or something).
		if (Mathf.Abs(remainingTime - _rushable.TimeLeft()) > 1)
		{
			// Rebuilding the tween resyncs the bar from the rushable's real time left whenever the
			// shown seconds drift by more than one.
			StartTween();
		}
	}

	private void EndTween(object param)
	{
		Finished = true;
		_progressTweener = null;
	}

	public void HideProgressBar()
	{
		if (_progressBar != null)
		{
			if (_progressBar.foregroundWidget != null)
			{
				_progressBar.foregroundWidget.gameObject.SetActive(false);
			}
			if (_progressBar.backgroundWidget != null)
			{
				_progressBar.backgroundWidget.gameObject.SetActive(false);
			}
		}
	}

	#endregion
}
