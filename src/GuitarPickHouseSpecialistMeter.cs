/*
 * Animates a two-bar charge meter: a gain bar moves first and a total bar follows it, both as
 * fractions of a maximum charge. UpdateCharge either fades the meter container in and then chains
 * the gain and total tweens, or, when a sequence already exists, cuts it and starts the gain tween
 * at once. Only one ZTween sequence is held in _activeTweener, and each step resets the previous
 * one before creating its own. When the total tween ends, the callback passed to UpdateCharge runs
 * once and is cleared. Disabling the component runs it early.
 */
using System;
using UnityEngine;

public class GuitarPickHouseSpecialistMeter : MonoBehaviour {
	public const string TOOLTIP_JUMP_ANIM_NAME = "ProgressTooltipJump";
	
	[SerializeField] protected UIWidget _containerMeter;
	[SerializeField] protected UISprite _containerPick;
	[SerializeField] protected UIProgressBar _meterGainSprite;
	[SerializeField] protected UIProgressBar _meterTotalSprite;
	[SerializeField] protected UISprite _itemSprite;
	[SerializeField] protected UILabel _itemLabel;

	[SerializeField] protected float _animationDelay;
	[SerializeField] protected float _animationTotalDelay;
	[SerializeField] protected float _animationTime = 1;
	/// <summary>
	/// Any negative value makes the total tween reuse _animationTime instead of its own duration.
	/// </summary>
	[SerializeField] protected float _animationTimeTotal = -1;
	[SerializeField] protected float _delayBeforeFade = 2;
	[SerializeField] protected float _fadeTime = 0.5f;
	
	public float fadeOutTime = 4;
	[SerializeField] protected Vector3 _explodeSize = new Vector3(4, 4, 4);

	private float _maxCharge;
	private float _currentTotalCharge;
	private float _currentGainCharge;
	private float _endCharge;
	private ZTween.Sequence _activeTweener;
	private Action _postChargeAnimCallback;

	public UISprite GetItemSprite() {
		return _itemSprite;
	}
	
	public UILabel GetItemLabel() {
		return _itemLabel;
	}

	/// <summary>
	/// Bar values are fractions of _maxCharge, so 30 out of a max of 120 fills the gain bar to
	/// 0.25.
	/// </summary>
	public float ChargeGain {
		get { return _currentGainCharge; }
		set {
			_currentGainCharge = value;
			_meterGainSprite.value = _currentGainCharge / _maxCharge;
		}
	}

	public float ChargeTotal {
		get { return _currentTotalCharge; }
		set {
			_currentTotalCharge = value;
			_meterTotalSprite.value = _currentTotalCharge / _maxCharge;
		}
	}

	/// <summary>
	/// Both containers start invisible and only the meter is faded back in by ShowCharge, so
	/// _containerPick stays at alpha 0 here.
	/// </summary>
	private void OnEnable() {
		_containerMeter.alpha = 0;
		_containerPick.alpha = 0;

		ShowCharge();
	}

	private void OnDisable() {
		// Runs any pending callback before stopping, so a caller waiting on UpdateCharge still
		// hears back when the object is disabled mid-animation.
		TweenPostAnim();
		StopTweens();
	}
	
	/// <summary>
	/// Max is stored first because both setters divide by it, then both bars jump to the value
	/// without any tween.
	/// </summary>
	public void SilentSetCharge(int charge, int maxCharge) {
		_maxCharge = maxCharge;
		ChargeGain = charge;
		ChargeTotal = charge;
	}

	public void ShowCharge() {
		// Drops any callback left from an earlier UpdateCharge, so fading back in never triggers
		// it.
		_postChargeAnimCallback = null;
		_containerMeter.transform.localScale = Vector3.one;
		TweenInContainer(null);

		if (GetComponent<Animation>() != null) {
			GetComponent<Animation>().Play();
		}
	}
	
	public void HideCharge() {
		TweenOutContainer(null, false);
	}

	public void UpdateCharge(int start, int end, int max, Action finishedChargeAnimCallback) {
		_postChargeAnimCallback = finishedChargeAnimCallback;
		_endCharge = end;
		_maxCharge = max;
		_containerMeter.transform.localScale = Vector3.one;
		// The else branch runs only while no sequence has been created yet. Once OnEnable has run,
		// a sequence object is always present.
		if (_activeTweener != null) {
			// A restart from zero empties both bars, so the gain tween climbs from 0 instead of
			// from the last shown values.
			if (start == 0) {
				ChargeTotal = 0;
				ChargeGain = 0;
			}
			_activeTweener.Reset();
			_activeTweener = null;
			_containerMeter.alpha = 1;
			TweenChargeLabelNotReadyGain();
		}
		else {
			ChargeTotal = start;
			ChargeGain = start;
			TweenInContainer(data => {
				TweenChargeLabelNotReadyGain();
			});
		}
	}

	private void StopTweens() {
		if (_activeTweener != null) {
			_activeTweener.Reset();
		}
	}

	private void TweenInContainer(ZTween.OnTweenEnd onTweenEnd) {
		StopTweens();
		_activeTweener = ZTween.CreateSequence();
		_activeTweener.FadeTo(_containerMeter.gameObject, 1, _fadeTime, ZTween.Ease.Linear, 0, onTweenEnd);
	}
	
	private void TweenChargeLabelNotReadyGain() {
		if (GetComponent<Animation>() != null && GetComponent<Animation>().GetClip(TOOLTIP_JUMP_ANIM_NAME) != null) {
			GetComponent<Animation>().Play(TOOLTIP_JUMP_ANIM_NAME);
		}
		
		StopTweens();
		_activeTweener = ZTween.CreateSequence();
		
		// gain
		_activeTweener.Custom(gameObject, _endCharge, _animationTime / 2, 
			(go, to) => ChargeGain,
			(go, from, to, ease, ratio) => ChargeGain = (float)ease((float)from, (float)to, ratio),
			ZTween.Ease.Linear,
			_animationDelay,
			data => {
				TweenChargeLabelNotReadyTotal();
			}
		);
	}
	
	private void TweenChargeLabelNotReadyTotal() {
		StopTweens();
		_activeTweener = ZTween.CreateSequence();
		// With _animationTimeTotal at -1 and _animationTime at 1, the total bar eases over 1
		// second.
		float overrideTime = _animationTimeTotal >= 0 ? _animationTimeTotal : _animationTime;
		// total
		_activeTweener.Custom(gameObject, _endCharge, overrideTime, 
			(go, to) => ChargeTotal,
			(go, from, to, ease, ratio) => ChargeTotal = (float)ease((float)from, (float)to, ratio),
			ZTween.Ease.EaseOutCubic,
			_animationTotalDelay,
			data => {
				TweenPostAnim();
			}
		);
	}
	
	/// <summary>
	/// When a ProgressTooltip is present, closing is left to it and no fade or end callback is
	/// created. delayFade only matters otherwise, and HideCharge passes false.
	/// </summary>
	private void TweenOutContainer(ZTween.OnTweenEnd onTweenEnd, bool delayFade) {
		StopTweens();

		ProgressTooltip tooltip = GetComponent<ProgressTooltip>();
		if (tooltip != null) {
			tooltip.CloseIfNotClosing();
		} else {
			_activeTweener = ZTween.CreateSequence();
			_activeTweener.FadeTo(_containerMeter.gameObject, 0, _fadeTime, ZTween.Ease.Linear,
				(delayFade) ? _delayBeforeFade : 0, onTweenEnd);
		}
	}
	
	/// <summary>
	/// The callback is cleared after it runs, so a later OnDisable or tween end cannot fire it a
	/// second time.
	/// </summary>
	private void TweenPostAnim() {
		if (_postChargeAnimCallback != null) {
			_postChargeAnimCallback();
			_postChargeAnimCallback = null;
		}
	}
}
