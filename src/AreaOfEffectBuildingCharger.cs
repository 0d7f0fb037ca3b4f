/*
 * Charges nearby buildings when the building on this object is funded. Start caches the sibling
 * components and subscribes to the static FundableBuilding.OnFund event. That event fires for any
 * funded building, so OnFund acts only when the reference matches its own. Charge asks
 * WorldCellManager for every obstruction within the area-of-effect range of this object's position
 * and hands each one to TryChargeObstruction, which charges those carrying a ChargeableBuilding.
 * GetChargeableBuildingCount runs the same region query to count them.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SVDataScript),
                  typeof(FundableBuilding),
                  typeof(SVObstruction))]
public class AreaOfEffectBuildingCharger : MonoBehaviour
{
    private FundableBuilding _fundableBuilding;
    private IProtoCharger _chargerData;
    private IProtoAreaOfEffect _areaOfEffectData;
    
    private SVObstruction _cachedObstruction;
    private Transform _cachedTransform;

    /// <summary>
    /// Sequence number passed to each charged building; Charge resets it to 0 and each
    /// ChargeByAmount call bumps it, so buildings get 0, 1, 2 in visit order.
    /// </summary>
    private int _chargeIndex = 0;

	private void Start()
	{
	    _fundableBuilding = gameObject.GetComponent<FundableBuilding>();
        FundableBuilding.OnFund += OnFund;
        
        SVDataScript dataScript = gameObject.GetComponent<SVDataScript>();
	    _chargerData = dataScript.Data as IProtoCharger;
	    _areaOfEffectData = dataScript.Data as IProtoAreaOfEffect;
        
        _cachedObstruction = gameObject.GetComponent<SVObstruction>();
        _cachedTransform = gameObject.transform;
	}

    private void OnDestroy()
    {
        // Unsubscribes from the static event so a destroyed charger is not still called on later
        // funds.
        FundableBuilding.OnFund -= OnFund;
    }

    private void OnFund(FundableBuilding building)
    {
        if (building == _fundableBuilding)
        {
            Charge();    
        }
    }

    private void Charge()
    {
        _chargeIndex = 0;
        WorldCellManager.Instance.ForEachObstructionInRegion(TryChargeObstruction,
                                                             _cachedObstruction,
                                                             _areaOfEffectData.areaOfEffect.Range,
                                                             _cachedTransform.position);      
    }

    private void TryChargeObstruction(SVObstruction obstruction)
    {
        ChargeableBuilding chargeableBuilding = obstruction.gameObject.GetComponent<ChargeableBuilding>();
        
        if (chargeableBuilding != null)
        {
            // Defaults to the minimum. A building whose level-stripped proto ID is in
            // chargeBonusProtoIDs gets maxChargeAmount, so the random range passed below becomes
            // max..max. A building without a data script is skipped and does not advance the
            // index.
            float chargeAmount = _chargerData.minChargeAmount;
            
            if (_chargerData.chargeBonusProtoIDs != null)
            {
                SVDataScript dataScript = obstruction.GetComponent<SVDataScript>();
                if (dataScript == null)
                {
                    Debug.LogError("Data script is null on obstruction, cannot charge.");
                    return;
                }

                for (int i = 0; i < _chargerData.chargeBonusProtoIDs.Length; i++)
                {
                    if (_chargerData.chargeBonusProtoIDs[i] == dataScript.Data.StripLevelFromProtoID())
                    {
                        chargeAmount = _chargerData.maxChargeAmount;
                        break;
                    }
                }
            }
            
            chargeableBuilding.ChargeByAmount(chargeAmount,
                                              _chargerData.maxChargeAmount,
                                              _chargerData.chargeType,
                                              _chargeIndex++);
        }
    }
    /// <summary>
    /// Uses the same region as Charge but checks neither charge type nor bonus IDs.
    /// </summary>
    public int GetChargeableBuildingCount()
    {
        int chargeableCount = 0;
        
        WorldCellManager.Instance.ForEachObstructionInRegion(obstruction =>
        {
            ChargeableBuilding chargeableBuilding = obstruction.gameObject.GetComponent<ChargeableBuilding>();
            if (chargeableBuilding != null)
            {
                chargeableCount++;
            }
        }, _cachedObstruction, _areaOfEffectData.areaOfEffect.Range, _cachedTransform.position);
        
        return chargeableCount;
    }
}
