/*
 * Shows one area-of-effect source as a sprite and a label holding its bonus amount, both tinted
 * with the active color. Init stores the source data and obstruction, computes a base amount,
 * fills the sprite and label through OnSpawn, and registers with AreaOfEffectView; Remove and
 * OnDestroy deregister. Each update reads the bonus from AreaOfEffectManager, pulses the label
 * font when the bonus changed, and counts the text from the previous value to the new one.
 * PulseEffectAmount and the HoldPulse coroutine share the pulse-hold state.
 */
using UnityEngine;
using System.Collections;

public class AreaOfEffectSpriteController : MonoBehaviour
{
	[SerializeField]
	protected UILabel _effectLabel;

	[SerializeField]
	protected UISprite _sprite;

	[SerializeField]
	protected Color _activeColor;

	[SerializeField]
	protected UISimpleTweener _tweenerFontScaleUp;

	[SerializeField]
	protected UISimpleTweener _tweenerFontScaleDown;

	private ProtoAreaOfEffect _aoeData;
	private SVObstruction _obstruction;

	private static float _pulsingHoldDuration = 0.3f;

	private int _baseAmount = 0;
	/// <summary>
	/// OnSpawn overwrites this with the current bonus before calling SetAmount, so a spawn with a
	/// label shows no pulse.
	/// </summary>
	private float _previousAmount = float.MinValue;
	private bool _holdingPulse = false;
	private float _pulsingHoldEndTime;

	public void Init(IProtoAreaOfEffect areaOfEffectData, SVObstruction obstruction)
	{
		_aoeData = areaOfEffectData.areaOfEffect;
		_obstruction = obstruction;
		InitializeBaseAmount(areaOfEffectData);

		OnSpawn(areaOfEffectData.areaOfEffect.aoeType);

		AreaOfEffectView.RegisterAreaOfEffectSpriteController(this, obstruction);
	}

	private void InitializeBaseAmount(IProtoAreaOfEffect aoeSourceData)
	{
		var aoeItemName = AreaOfEffectInventoryTracker.GetItemNameForAreaOfEffectType(aoeSourceData.areaOfEffect.aoeType);
		_baseAmount = 0;

		if(aoeItemName != "Population") // we only currently show the base amount for population sources
		{
			return;
		}

		var marketInfo = aoeSourceData as IProtoMarketInfo;
		if(marketInfo != null)
		{
			// An object that is both a market and a resource granter adds both counts to the base.
			_baseAmount += marketInfo.marketInvestment.rewards.GetItemCount(aoeItemName);
		}

		var resourceGranter = aoeSourceData as IProtoResourceGranter;
		if(resourceGranter != null)
		{
			_baseAmount += resourceGranter.grantedResources.GetItemCount(aoeItemName);
		}
	}

	public void Remove()
	{
		AreaOfEffectView.DeregisterAreaOfEffectSpriteController(this, _obstruction);

		_aoeData = null;
		_obstruction = null;

		_sprite.spriteName = string.Empty;
		_effectLabel.text = string.Empty;
	}

	private void OnDestroy()
	{
        // Remove has already deregistered and cleared _obstruction, so this check keeps it from
        // deregistering twice.
        if (_obstruction != null) 
        {
            AreaOfEffectView.DeregisterAreaOfEffectSpriteController(this, _obstruction);
        }
	}

	public void UpdateAreaOfEffectSourceSpriteController()
	{
		var amt = AreaOfEffectManager.GetSourceBonus(_aoeData, _obstruction);
		SetAmount(amt);
	}

	private void SetAmount(float newAmount)
	{
		if(newAmount != _previousAmount)
		{
			PulseEffectAmount();
		}

		// This runs even when the value is unchanged; from and to are then equal, so the text
		// stays steady.
		StartCoroutine(UpdateEffectAmount(_previousAmount, newAmount, _pulsingHoldDuration));
		_previousAmount = newAmount;
	}

	private void PulseEffectAmount()
	{
		if(_holdingPulse)
		{
			// Each change during the hold adds 0.3s: two changes keep the label enlarged 0.6s past
			// the first end time.
			_pulsingHoldEndTime += _pulsingHoldDuration;
			return;
		}

		// The running scale-up will start HoldPulse anyway, so this change joins that pulse.
		if(_tweenerFontScaleUp.IsTweening)
		{
			return;
		}

		if(_tweenerFontScaleDown.IsTweening)
		{
			_tweenerFontScaleDown.KillTween();
		}

		_tweenerFontScaleUp.DoTween(()=>{
			StartCoroutine(HoldPulse());
		});
	}

	private IEnumerator HoldPulse()
	{
		_holdingPulse = true;
		_pulsingHoldEndTime = Time.time + _pulsingHoldDuration;
		while(_pulsingHoldEndTime > Time.time)
		{
			yield return null;
		}
		_holdingPulse = false;

		_tweenerFontScaleDown.DoTween();
	}

	public virtual void OnSpawn(AreaOfEffectType aoeType)
	{
		if(_effectLabel != null)
		{
			_previousAmount = AreaOfEffectManager.GetSourceBonus(_aoeData, _obstruction);
			SetAmount(_previousAmount);
			_effectLabel.color = _activeColor;
		}

		AreaOfEffectView.SetSpriteWithAreaOfEffectType(_sprite,aoeType);
		_sprite.color = _activeColor;
	}

	private IEnumerator UpdateEffectAmount(float fromAmount, float toAmount, float duration)
	{
		StopCoroutine("UpdateEffectAmount");

		if(_effectLabel != null)
		{
			if(duration > 0f)
			{
				var endTime = Time.time + duration;
				while(endTime > Time.time)
				{
					// With duration 0.3 and 0.15s left, progress is 0.5, so going from 10 to 20
					// shows base + 15.
					var progress = 1f - ((endTime - Time.time) / duration);
					var amount = _baseAmount + Mathf.Lerp(fromAmount, toAmount, progress);
					_effectLabel.text = AreaOfEffectLoc.GetFormattedAreaOfEffectBonusString(amount, _aoeData.aoeType);
					yield return null;
					// Remove sets _aoeData to null, so this exits before the next frame reads it.
					if(_aoeData == null)
					{
						yield break;
					}
				}
			}
			
			_effectLabel.text = AreaOfEffectLoc.GetFormattedAreaOfEffectBonusString(_baseAmount + toAmount, _aoeData.aoeType);
		}
	}
}
