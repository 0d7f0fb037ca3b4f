/*
 * Drives a radial fill meter. UpdateCharge fades the container in over 0.5 seconds, tweens the
 * fill from start to end over _animationTime, then fades out after a 3.5 second delay. SetToReady
 * quickly shows the container and runs the fill to the last end value together with the fade, then
 * fades a checkmark in. SetToNotReady fades the checkmark out and then the container. Most steps
 * replace _activeTweener with a new sequence without resetting the one before it; only
 * UpdateCharge and SetToReady reset it.
 */
using UnityEngine;

public class GuitarPickRadialMeter : MonoBehaviour {
	[SerializeField] protected UIWidget _containerWidget;
	[SerializeField] protected UISprite _checkmarkSprite;
	[SerializeField] protected UISprite _meterSprite;
	[SerializeField] protected float _animationTime = 1;

	private float _maxCharge;
	private float _currentCharge;
	private float _endCharge;
	private ZTween.Sequence _activeTweener;

	public float CurrentCharge {
		get { return _currentCharge; }
		set {
			_currentCharge = value;
			// fillAmount is the fraction of max, so 3 of 4 fills three quarters of the circle.
			_meterSprite.fillAmount = _currentCharge / _maxCharge;
		}
	}

	private void Awake() {
		_containerWidget.alpha = 0;
		_checkmarkSprite.alpha = 0;
	}
	
	public void UpdateCharge(int start, int end, int max) {
		_endCharge = end;
		_maxCharge = max;
		if (_activeTweener != null) {
			// A start of zero empties the fill first, so the tween from the cut-off sequence
			// restarts at 0.
			if (start == 0) {
				CurrentCharge = 0;
			}
			_activeTweener.Reset();
			_activeTweener = null;
			_containerWidget.alpha = 1;
			TweenChargeLabel();
		}
		else {
			CurrentCharge = start;
			TweenInContainer();
		}
	}
	
	private void TweenInContainer() {
		_activeTweener = ZTween.CreateSequence();
		_activeTweener.FadeTo(_containerWidget.gameObject, 1, 0.5f, ZTween.Ease.Linear, 0, data => {
			TweenChargeLabel();
		});
	}
	
	private void TweenChargeLabel() {
		_activeTweener = ZTween.CreateSequence();
		_activeTweener.Custom(gameObject, _endCharge, _animationTime, 
			(go, to) => CurrentCharge,
			(go, from, to, ease, ratio) => CurrentCharge = (float)ease((float)from, (float)to, ratio), 
			ZTween.Ease.Linear, 0.0f, data => {
				TweenOutContainer();
			}
		);
	}
	
	private void TweenOutContainer() {
		_activeTweener = ZTween.CreateSequence();
		_activeTweener.FadeTo(_containerWidget.gameObject, 0, 0.5f, ZTween.Ease.Linear, 3.5f);
	}
	
	private void TweenOutContainerFast() {
		_activeTweener = ZTween.CreateSequence();
		_activeTweener.FadeTo(_containerWidget.gameObject, 0, 0.5f, ZTween.Ease.Linear, 0f);
	}

	public void SetToReady() {
		if (_activeTweener != null) {
			_activeTweener.Reset();
			_activeTweener = null;
		}
		
		// The group runs the quick fade and the 1 second fill at the same time. It is not stored
		// in _activeTweener, so a later UpdateCharge cannot reset it.
		ZTween.Group group = ZTween.CreateGroup();
		group.FadeTo(_containerWidget.gameObject, 1, 0.1f);
		group.Custom(gameObject, _endCharge, 1.0f, 
			(go, to) => CurrentCharge,
			(go, from, to, ease, ratio) => CurrentCharge = (float)ease((float)from, (float)to, ratio), 
			ZTween.Ease.Linear,	0.0f, data => {
				EnableCheckmark();
			}
		);
	}
	
	private void EnableCheckmark() {
		// The checkmark fades are standalone tweens outside _activeTweener.
		ZTween.FadeTo(_checkmarkSprite.gameObject, 1, 0.5f);
	}

	public void SetToNotReady() {
		DisableCheckmark();
	}
	
	private void DisableCheckmark() {
		ZTween.FadeTo(_checkmarkSprite.gameObject, 0, 0.5f, ZTween.Ease.Linear, 0f, data => {
			TweenOutContainerFast();
		});
	}
}
