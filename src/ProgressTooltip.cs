using UnityEngine;
using System;
using System.Collections;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Simple class for controlling a progress tooltip that appears near a target object.
/// Progress tooltips are generally used for objectives that define a measurable
/// target number or goal.
/// </summary>
[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(CityUIFollowTarget))]
public class ProgressTooltip : MonoBehaviour
{
	/// <summary>
	/// Placeholder animation identifier for animation names.
	/// </summary>
	public const string TOOLTIP_IN_ANIM_NAME    = "ProgressTooltipIn";

	/// <summary>
	/// Placeholder animation identifier for animation names.
	/// </summary>
	public const string TOOLTIP_OUT_ANIM_NAME   = "ProgressTooltipOut";

	/// <summary>
	/// Placeholder animation identifier for animation names.
	/// </summary>
	public const string TOOLTIP_JUMP_ANIM_NAME  = "ProgressTooltipJump";

	/// <summary>
	/// The progress bar UI item.
	/// </summary>
	[SerializeField]
	protected UIProgressBar _progressBar        = null;

	/// <summary>
	/// The difference progress bar.
	/// </summary>
	[SerializeField]
	protected UIProgressBar _progressBarDiff    = null;

	/// <summary>
	/// The _amount label.
	/// </summary>
	[SerializeField]
	protected UILabel _amountLabel              = null;
	
	/// <summary>
	/// The _max label.
	/// </summary>
	[SerializeField]
	protected UILabel _maxLabel                 = null;
	
	/// <summary>
	/// Type of progress tooltip being displayed.
	/// </summary>
	[SerializeField]
	protected ProgressTooltipType _progressTooltipType = ProgressTooltipType.integer;

	/// <summary>
	/// da tween curve
	/// </summary>
	[SerializeField]
	protected AnimationCurve _progressTweenCurve;

	/// <summary>
	/// The da sprite.
	/// </summary>
	public UISprite sprite                      = null;

	/// <summary>
	/// Amount that goal is being changed by -- negative means reducing goal
	/// </summary>
	private int _changeAmount;

	/// <summary>
	/// The goal's new maximum amount.
	/// </summary>
	private int _maxAmount;

	/// <summary>
	/// goal's current amount.
	/// </summary>
	private int _currentAmount;

	/// <summary>
	/// The _start progress. (current progress before objective progresses/regresses)
	/// </summary>
	private float _startProgress;

	/// <summary>
	/// The _target progress. (current progress after objective progresses/regresses)
	/// </summary>
	private float _targetProgress;

	/// <summary>
	/// The _tween progress.
	/// </summary>
	private float _tweenProgress;

	/// <summary>
	/// The speed (in seconds) the tooltip progress will tween up.
	/// </summary>
	[SerializeField]
	protected float _tweenUpSpeed   = 1.5f;

	/// <summary>
	/// The speed (in seconds) the tooltip progress will tween down.
	/// </summary>
	[SerializeField]
	protected float _tweenDownSpeed = 2.5f;

	/// <summary>
	/// The maximum delay (in seconds) before the tooltip progress will tween.
	/// </summary>
	[SerializeField]
	protected float _tweenProgressDelay = 0.25f;

	/// <summary>
	/// The delay (in seconds) between the tooltip progress tween is complete
	/// and the tooltip is animated out.
	/// </summary>
	[SerializeField]
	protected float _outAnimDelay = 0.15f;

	/// <summary>
	/// da lossColor
	/// </summary>
	[SerializeField]
	protected Color _lossColor;

	/// <summary>
	/// da gainColor
	/// </summary>
	[SerializeField]
	protected Color _gainColor;
	
	/// <summary>
	/// da fullColor
	/// </summary>
	[SerializeField]
	protected Color _fullColor;
	
	/// <summary>
	/// da diffLossColor
	/// </summary>
	[SerializeField]
	protected Color _diffLossColor;
	
	/// <summary>
	/// da diffGainColor
	/// </summary>
	[SerializeField]
	protected Color _diffGainColor;
	
	/// <summary>
	/// da diffFullColor
	/// </summary>
	[SerializeField]
	protected Color _diffFullColor;

	/// <summary>
	/// da _uiFollowTarget
	/// </summary>
	[SerializeField]
	protected CityUIFollowTarget _uiFollowTarget;

	/// <summary>
	/// Whether this tooltip is tweening its progress bar or not.
	/// </summary>
	private bool _isTweeningProgress    = false;

	/// <summary>
	/// Whether this tooltip should destroy itself when it finishes
	/// tweening or animates out.
	/// </summary>
	private bool _destroyAfterTween     = false;

	/// <summary>
	/// Whether this progress meter is intended to be destroyed
	/// or just deactivated when its tween is completed.
	/// </summary>
	[SerializeField]
	protected bool _destroyOnHide       = true;

	
	/// <summary>
	/// Cached reference to the tooltip's animation component.
	/// </summary>
	Animation _animation         =   null;

	/// <summary>
	/// Event that is raised whenever this instance is destroyed.
	/// </summary>
	public event Action Destroyed;

	/// <summary>
	/// Raises the destroyed event.
	/// </summary>
	private void RaiseDestroyed()
	{
		// With no subscribers the event is null, so it has to be checked before it is invoked.
		if (this.Destroyed != null)
		{
			this.Destroyed();
		}
	}

	/// <summary>
	/// Unity's method invoked when this instance is awakened.
	/// </summary>
	void Awake()
	{
		// Default progress values to 0 each time prefab is instantiated.
		_progressBar.value      = 0f;
		// Both bars start empty on every instantiation, so a reused prefab never shows stale fill.
		_progressBarDiff.value  = 0f;

		if (_uiFollowTarget == null)
		{
			_uiFollowTarget     = GetComponent<CityUIFollowTarget>();
		}
		
		_animation              = GetComponent<Animation>();

		// Stopping first makes the in animation restart from its first frame even if it was
		// already playing.
		_animation.Stop();
		_animation.Play(TOOLTIP_IN_ANIM_NAME);
	}

	/// <summary>
	/// Unity's method to invoke when this instance is disabled.
	/// </summary>
	void OnDisable()
	{
		// A tooltip that is only deactivated can be enabled again later, so a pending
		// self-destruct must not carry over to its next show.
		_destroyAfterTween  = false;
	}

	
	/// <summary>
	/// Kills the tooltip.
	/// </summary>
	private void KillTooltip()
	{
		// Listeners are told before the object is destroyed or deactivated, while it is still
		// valid.
		RaiseDestroyed();

		// Some of our progress tooltips are not meant to be destroyed,
		// but just hidden until the next time they are activated.
		if (_destroyOnHide)
		{
			GameObject.Destroy(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets a value that will affect the progress bar, but not move the tooltip.
	/// </summary>
	/// <param name="changeAmount">The amount to adjust the progress bar. May be negative.</param>
	/// <param name="currentAmount">The proffered total of the watched value.</param>
	/// <param name="maxAmount">The goal value.</param>
	/// <param name="destroyAfterTween">If <c>true</c>, the tooltip will self-destruct after displaying the new value.</param>
	public void SetPotential(int changeAmount, int currentAmount, int maxAmount, bool destroyAfterTween)
	{
		// Repeated calls with identical values return here and leave the running tween alone.
		if (SetTweenFields(changeAmount, currentAmount, maxAmount, destroyAfterTween))
		{
			//show the old values until the tween kicks in, so that the top bar is not ahead of the bottom one
			if (changeAmount >= 0)
			{
				// On a gain, the top bar holds the old fill while the diff bar grows to the new
				// one. On a loss, the top bar drops at once and the diff bar shrinks from the old
				// fill.
				_progressBar.value = _startProgress;
			}
			else
			{
				_progressBar.value = _targetProgress;
			}

			//start the tween from the old value
			_progressBarDiff.value = _startProgress;

			UpdateTooltipText();
			UpdateColor(false);

			if (!destroyAfterTween)
			{
				AnimateBackIn();
			}

			// Every tween coroutine reads this shared field, so resetting it restarts the progress
			// of all of them.
			_tweenProgress = 0f;
			// Unity's overloaded equality makes a destroyed component compare equal to null, and a
			// coroutine cannot be started on it.
			if (this != null)
			{
				StartCoroutine(TweenUIProgressBar(_progressBarDiff));
			}
		}
	}
	
	/// <summary>
	/// Sets the progress of the tooltip without destroying it.
	/// </summary>
	/// <param name='changeAmount'>
	/// The amount by which the progress changed.
	/// </param>
	/// <param name="currentAmount">The proffered total of the watched value.</param>
	/// <param name="maxAmount">The goal value.</param>
	public void SetProgress(int changeAmount, int currentAmount, int maxAmount)
	{
		// The return value is ignored, so this always tweens, even with unchanged values, and it
		// always sets destroy-after-tween.
		SetTweenFields(changeAmount, currentAmount, maxAmount, true);

		//show the old values until the tween kicks in, so that the top bar is not ahead of the bottom one
		_progressBar.value = _startProgress;
		
		// A diff bar at or below 1% is treated as not pre-filled by SetPotential.
		if(_progressBarDiff.value <= 0.01f)
		{
			// If the bottom bar hasn't been pre-tweened by SetPotential, just start
			// this tweening from the final value, so we're not counting from zero.
			_progressBarDiff.value = _targetProgress;
		}

		UpdateTooltipText();
		UpdateColor(_currentAmount == maxAmount);

		AnimateBackIn();

		_tweenProgress = 0f;
		if (this != null)
		{
			StartCoroutine(TweenUIProgressBar(_progressBar));
		}
	}

	/// <summary>
	/// Sets the fields that are used during the tweening, unless the new set
	/// is the exact same set being displayed.
	/// </summary>
	/// <returns><c>true</c>, if tween fields were set, <c>false</c> otherwise.</returns>
	/// <param name="changeAmount">Change amount.</param>
	/// <param name="currentAmount">Current amount.</param>
	/// <param name="maxAmount">Max amount.</param>
	/// <param name="destroyAfterTween">If set to <c>true</c> destroy after tween.</param>
	private bool SetTweenFields(int changeAmount, int currentAmount, int maxAmount, bool destroyAfterTween)
	{
		bool fieldsDiffer = false;
		// The destroy flag is part of the comparison, so the same numbers with a different flag
		// still count as new.
		fieldsDiffer |= _destroyAfterTween != destroyAfterTween;
		fieldsDiffer |= _changeAmount != changeAmount;
		fieldsDiffer |= _currentAmount != currentAmount;
		fieldsDiffer |= _maxAmount != maxAmount;

		if (fieldsDiffer)
		{
			_destroyAfterTween  = destroyAfterTween;
			_changeAmount       = changeAmount;
			_maxAmount          = maxAmount;
			_currentAmount      = currentAmount;
			// The float cast avoids integer division. Clamp01 keeps both values in 0..1, e.g.
			// current 6, change 2, max 10 gives target 0.6 and start 0.4.
			_targetProgress     = Mathf.Clamp01((float)_currentAmount / _maxAmount);
			_startProgress      = Mathf.Clamp01((float)(_currentAmount - changeAmount) / _maxAmount);
		}

		return fieldsDiffer;
	}

	/// <summary>
	/// Plays the progress bar "in" animation sequence
	/// </summary>
	private void AnimateBackIn()
	{
		// If they represent a percentage, we don't animate them in/out
		if (_animation != null && _progressTooltipType != ProgressTooltipType.percentageChange)
		{
			// Percentage-change tooltips never replay the in animation.
			_animation.Stop();
			_animation.Play(TOOLTIP_IN_ANIM_NAME);
		}
	}

	/// <summary>
	/// Invoked via event when the "In" animation completes.
	/// </summary>
	void OnAnimInComplete()
	{
		// Called from an animation event. It starts the diff tween unless this is a
		// percentage-change tooltip that is due to destroy itself.
		if (this != null && 
		    (!_destroyAfterTween ||  
		    _progressTooltipType != ProgressTooltipType.percentageChange))
		{
			StartCoroutine(TweenUIProgressBar(_progressBarDiff));
		}
	}
	
	/// <summary>
	/// Tweens the progress bar ui object's value up to or down to its target progress.
	/// </summary>
	/// <param name="progressBar">The progress bar ui object to affect.</param>
	private IEnumerator TweenUIProgressBar(UIProgressBar progressBar)
	{
		_isTweeningProgress     = true;

		// A random start delay between 0 and _tweenProgressDelay keeps several tooltips from
		// filling in lockstep.
		float tweenDelay        = UnityEngine.Random.Range(0f, _tweenProgressDelay);
		float delayProgress     = 0f;

		// Generate a random tween delay so that it looks like these Request progresses are getting filled in naturally and aren't all in lockstep
		while (delayProgress < tweenDelay)
		{
			yield return 0;
			delayProgress       += Time.deltaTime;
		}

		while (_tweenProgress < 1f)
		{
			progressBar.value   = Mathf.Lerp(_startProgress, _targetProgress, _progressTweenCurve.Evaluate(_tweenProgress));
			yield return 0;
			// The speeds are rates, not durations: 1.5 finishes a rise in about 0.67 s, and 2.5
			// finishes a fall in 0.4 s.
			_tweenProgress      += Time.deltaTime * (_startProgress < _targetProgress? _tweenUpSpeed : _tweenDownSpeed);
		}
		
		// Pause at the end of the tween for just a second before animating the tooltip out.
		delayProgress           = 0f;

		while (delayProgress < _outAnimDelay)
		{
			yield return 0;
			delayProgress       += Time.deltaTime;
		}

		_isTweeningProgress     = false;

		// The flag is read only at the end, so CloseIfNotClosing can set it during the tween and
		// the kill happens here.
		if (_destroyAfterTween)
		{
			KillTooltip();
		}
	}

	/// <summary>
	/// Updates the tooltip text based on it's progress tooltip type.
	/// </summary>
	private void UpdateTooltipText()
	{
		// Hide the max label if it exists
		if(_maxLabel != null)
		{
			_maxLabel.gameObject.SetActive(false);
		}
		
		switch (_progressTooltipType)
		{
			case ProgressTooltipType.integer:
				_amountLabel.text = ZLoc.T2("Dialogs", "Fraction", "current", _currentAmount, "total", _maxAmount);
				break;
				
			case ProgressTooltipType.percentage:
				// Uses the clamped target, rounded, e.g. 0.666 shows 67.
				_amountLabel.text = Mathf.RoundToInt(_targetProgress * 100f).ToString() + ZLoc.T("Dialogs", "Percent");
				break;
				
			case ProgressTooltipType.change:
				if (_changeAmount > 0)
				{
					_amountLabel.text = ZLoc.T2("Dialogs", "plusCount", "count", _changeAmount);
				}
				else if (_changeAmount < 0)
				{
					_amountLabel.text = ZLoc.T2("Dialogs", "minusCount", "count", Mathf.Abs(_changeAmount));
				}
				else
				{
					// A change of zero is shown as a plain 0 with no sign.
					_amountLabel.text = _changeAmount.ToString();
				}
				break;
				
			case ProgressTooltipType.percentageChange:
				if (_maxLabel != null)
				{
					// only show the "/100" part when appropriate
					_maxLabel.gameObject.SetActive(_maxAmount > 0 && _currentAmount >= _maxAmount);
				}
				
				// show value increases as +10% or +10% (100) if there's a max value
				// and only display the max value when the meter's full
				if (_changeAmount >= 0)
				{
					// When the change equals the current value, only the increase is shown;
					// otherwise the new total is shown as well, e.g. change 10, current 30.
					if (_changeAmount == _currentAmount)
					{
						_amountLabel.text = ZLoc.T2("Dialogs", "PlusPercent", "amount", _changeAmount);
					}
					else
					{
						_amountLabel.text = ZLoc.T2("Dialogs", "PlusPercentAndValue", "amount", _changeAmount, "amount2", _currentAmount);
					}
				}
				else
				{
					_amountLabel.text = ZLoc.T2("Dialogs", "MinusPercent", "amount", Mathf.Abs(_changeAmount));
				}
				break;
		}
	}

	/// <summary>
	/// Updates the color.
	/// </summary>
	/// <param name="isFull">If set to <c>true</c> is full.</param>
	private void UpdateColor(bool isFull)
	{
		if(isFull)
		{
			_progressBar.SetColor(_fullColor);
			_progressBarDiff.SetColor(_diffFullColor);
		}
		else
		{
			// Equal start and target count as a gain.
			if(_targetProgress >= _startProgress)
			{
				_progressBar.SetColor(_gainColor);
				_progressBarDiff.SetColor(_diffGainColor);
			}
			else
			{
				_progressBar.SetColor(_lossColor);
				_progressBarDiff.SetColor(_diffLossColor);
			}
		}
	}

	/// <summary>
	/// Sets the follow target.
	/// </summary>
	/// <param name="target">Transform of target to follow.</param>
	public void SetFollowTarget(Transform target)
	{
		_uiFollowTarget.Target = target;
	}
	
	/// <summary>
	/// Plays tooltip completion animation and fills up the bar
	/// </summary>
	public void Complete()
	{
		SVSoundManager.Instance.PlaySoundEvent("sndPopMeterUp");
		// Replays the stored values. SetProgress does not check for changes, so the fill tween
		// always runs again.
		SetProgress(_changeAmount, _currentAmount, _maxAmount);
	}
	
	/// <summary>
	/// Closes the tooltip.
	/// </summary>
	/// <param name="immediate">If set to <c>true</c>, closes the tooltip immediately, regardless of any tween that's happening.</param>
	public void CloseIfNotClosing(bool immediate = false)
	{
		// Immediate closing skips any running tween. Destroying or deactivating the object also
		// stops its coroutines.
		if (immediate)
		{
			KillTooltip();
			return;
		}
		
		// While tweening, closing is deferred to the end of the tween. If the out animation is
		// playing, nothing is done here.
		if (_isTweeningProgress)
		{
			_destroyAfterTween = true;
		}
		else if (!_animation.IsPlaying(TOOLTIP_OUT_ANIM_NAME))
		{
			KillTooltip();
		}
	}
	
	/// <summary>
	/// The types of messages this UI is capable of displaying.
	/// </summary>
	protected enum ProgressTooltipType 
	{
		integer,
		percentage,
		change,
		percentageChange
	}
}
