/*
 * Shows a "+count" label for the item tied to one configured area-of-effect type while a building
 * is being placed. PlacementStarted caches the moved obstruction and computes the label if it is a
 * house with a resource granter or a source of the matching type. Each move into a new cell
 * recomputes the label from the cached references. PlacementDone clears the label and all three
 * references.
 */
using UnityEngine;
using Wellezo.Dravalin;
using Wellezo.Dravalin.ZLocalization;

public class CityHudAreaOfEffectDisplay : MonoBehaviour
{	
	[SerializeField] protected AreaOfEffectType _areaOfEffectType;
	[SerializeField] protected UILabel _bonusLabel;
	
	private SVObstruction _obstruction;
	private ResourceGranterBuilding _resourceGranter;
	/// <summary>
	/// Set only when the placed data's area of effect has the configured type, so sources of other
	/// types leave the label unchanged.
	/// </summary>
	private IProtoAreaOfEffect _areaOfEffect;
	
	private void Start()
	{
		_bonusLabel.text = string.Empty;
  		SVEngineNotifications.PlacementStarted += HandlePlacementStarted;
		SVEngineNotifications.EntityMoveIntoNewCell += HandleMovedIntoNewCell;
		SVEngineNotifications.PlacementDone += HandlePlacementDone;
	}
	
	private void OnDestroy()
	{
		SVEngineNotifications.PlacementStarted -= HandlePlacementStarted;
		SVEngineNotifications.EntityMoveIntoNewCell -= HandleMovedIntoNewCell;
		SVEngineNotifications.PlacementDone -= HandlePlacementDone;
	}
	
  	private void HandlePlacementStarted(GameObject movedItem)
  	{
		SVObstruction obstruction = movedItem.GetComponent<SVObstruction>();
		
		if (obstruction != null)
		{
			_obstruction = obstruction;
			
			SVDataScript dataScript = _obstruction.GetComponent<SVDataScript>();
			
			if (dataScript != null)
			{
				// See if this is a ResourceGranter
				ProtoHouse house = dataScript.Data as ProtoHouse;
				
				if (house != null)
				{
					// GetComponent may return null here; ShowResourceGranterBonus then clears the
					// label instead of showing a value.
					_resourceGranter = _obstruction.GetComponent<ResourceGranterBuilding>();
					ShowResourceGranterBonus();
				}
				
				// See if this is a source of an area of effect
				IProtoAreaOfEffect areaOfEffectSource = dataScript.Data as IProtoAreaOfEffect;
				
				// A building can be both a house and a matching source. Then the source bonus is
				// written last and replaces the house text. Roads and storage carry no area of effect.
				if (areaOfEffectSource != null && areaOfEffectSource.areaOfEffect != null && areaOfEffectSource.areaOfEffect.aoeType == _areaOfEffectType)
				{
					_areaOfEffect = areaOfEffectSource;
					ShowAreaOfEffectBonus();
				}
			}
		}
	}
	
	/// <summary>
	/// Both bonuses are computed from the cached obstruction, so they are refreshed after every
	/// cell change while placement lasts.
	/// </summary>
	private void HandleMovedIntoNewCell(GameObject movedItem, Vector3 oldPosition)
	{
		if (_resourceGranter != null)
		{
			ShowResourceGranterBonus();
		}
		if (_areaOfEffect != null)
		{
			ShowAreaOfEffectBonus();
		}
	}
	
	private void HandlePlacementDone(GameObject item, bool result)
	{
		_bonusLabel.text = string.Empty;
		
		_obstruction     = null;
		_resourceGranter = null;
		_areaOfEffect    = null;
	}
	
	private void ShowResourceGranterBonus()
	{
        if (_obstruction == null || _resourceGranter == null)
        {
            _bonusLabel.text = string.Empty;
            return;
        }

        // Outside EDIT placement mode the granter bonus is blanked, so only edit-mode moves of a
        // house show it.
        if (PlacementModeDelegator.Instance.CurrentPlacementMode != PlacementMode.EDIT)
        {
            _bonusLabel.text = string.Empty;
            return;
        }

		string itemName = AreaOfEffectInventoryTracker.GetItemNameForAreaOfEffectType(_areaOfEffectType);
		float bonus = AreaOfEffectManager.GetResourceGranterTargetBonus(_areaOfEffectType, _obstruction);
		
		// The float bonus is rounded by Mathf.RoundToInt, which rounds halves to even (2.5 gives
		// 2, 3.5 gives 4). The label shows the granter's GetAmountCanAdd result, not the raw
		// bonus.
		int amountCanAdd = _resourceGranter.GetAmountCanAdd(itemName, Mathf.RoundToInt(bonus));
				
		_bonusLabel.text = ZLoc.T2("Dialogs", "plusCount", new object[] { "count", amountCanAdd });
	}
	
	private void ShowAreaOfEffectBonus()
	{
		if (_obstruction == null || _areaOfEffect == null)
		{
			_bonusLabel.text = string.Empty;
			return;
		}
		
		float sourceBonus = AreaOfEffectManager.GetSourceBonus(_areaOfEffect.areaOfEffect, _obstruction);
		
		// Unlike the granter path, this capacity comes from InventoryHelper rather than from the
		// building, and no placement-mode check applies.
		int amountCanAdd = InventoryHelper.AmountOfItemCanAdd(AreaOfEffectInventoryTracker.GetItemNameForAreaOfEffectType(_areaOfEffect.areaOfEffect.aoeType), Mathf.RoundToInt(sourceBonus));
		
		_bonusLabel.text = ZLoc.T2("Dialogs", "plusCount", new object[] { "count", amountCanAdd });
	}
}
