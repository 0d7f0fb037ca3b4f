/*
 * Adds up deltas for one configured resource and shows a single "+count" tween for the total at
 * the end of the frame. The total resets one second later.
 */
using UnityEngine;
using System.Collections;

public class CityHudBonusDisplay : MonoBehaviour
{
	[SerializeField] protected string _resourceName;
	[SerializeField] protected UILabel _bonusLabel;
	[SerializeField] protected UISimpleTweener _positionTweener;
	[SerializeField] protected UISimpleTweener _fadeTweener;
	
	private int _cachedDelta;
	
	private void Start()
	{
	}
	
	private void OnDestroy()
	{
	}
	
	public void UpdateHudBonus(string resourceName, int amountAfterDelta, int delta)
	{
		if (_resourceName == resourceName)
		{
			_cachedDelta += delta;
			// Restarting the coroutine merges updates that arrive before the reset into one
			// display. For example, deltas 3 and 2 show "+5".
			StopAllCoroutines();
			StartCoroutine(UpdateEndOfFrame());
		}
	}	
	
	private IEnumerator UpdateEndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		
		if (_cachedDelta > 0)
		{
			_bonusLabel.text = Wellezo.Dravalin.ZLocalization.ZLoc.T2("HudTooltips", "AoEBonus_PlusText", new object[] { "count", _cachedDelta });
			
			_positionTweener.DoTween();
			_fadeTweener.DoTween();	
		}
		
		yield return new WaitForSeconds(1f);
		_cachedDelta = 0;
		
	}
}
