/*
 * Holds a building's accumulated charge, saves it to the user blob under key "c", and pushes each
 * change to the inspector-assigned Chargeable components. ChargeByAmount checks a charge against
 * those components, and UpdateCharge applies it 0.2 seconds later. UpdateCharge clamps to
 * capacity, notifies the components, and resets to zero once full. Capacity and the accepted
 * charge type come from IProtoChargeReceiver data, loaded lazily from SVDataScript.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChargeableBuilding : MonoBehaviour, IUserBlobCallbacks2, IPreserveDataAcrossUpgrades
{
    private int _currentCharge = 0;
    private int _pendingChargeAmount = 0;

    private IProtoChargeReceiver _chargerData;

    private const string LOC_PKG = "Dialogs";
    private const string LOC_KEY_CHARGING = "ActionBarBtn_Charging";
    private const string CURRENT_CHARGE_KEY = "c";

    /// <summary>
    /// A inspector assigned list of components to be charged and discharged
    /// This is to make the StarBucket component stateless
    /// </summary>
    public Chargeable[] _chargableBuildings;

    public int CurrentCharge
    {
        get { return _currentCharge; }
    }

    public int MaxCharge
    {
        get
        {
            InitChargerData();
            return _chargerData.chargeCapacity;
        }
    }

    /// <summary>
    /// Minimum fill percentage for the next UpdateCharge only; that update resets it to 0.
    /// </summary>
    public int ChargePercentageOnNext = 0;

    public void Awake()
    {
        SVGameManager.Instance.RegisterComponentForUserBlob(this);
    }
    
    public BlobSaveDictionary GetBlobDataToSave()
    {
        var dict = new BlobSaveDictionary();

        dict.Add(CURRENT_CHARGE_KEY, _currentCharge);
        
        return dict;
    }

    public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
    {
        _currentCharge = membersAndValues.GetOrDefaultInt32(CURRENT_CHARGE_KEY, 0);
    }

    public BlobSaveDictionary GetBlobDataToSaveBeforeUpgrade()
    {
        return GetBlobDataToSave();
    }

    public void RestoreFromBlobDataAfterUpgrade(Dictionary<string, object> membersAndValues)
    {
        RestoreFromBlobData(membersAndValues);
    }

    public void ChargeByAmount(float minChargeAmount, float maxChargeAmount, ChargeType chargeType, int chargeIndex)
    {
        InitChargerData();

        if (chargeType == _chargerData.chargeType)
        {
            // Random float between the bounds rounded to an int; equal bounds give a fixed amount.
            int chargeAmount = Mathf.RoundToInt(Random.Range(minChargeAmount, maxChargeAmount));
            bool chargeIsAllowed = true;
            for (int i = 0; i < _chargableBuildings.Length; i++)
            {
                // Bool &= does not short-circuit, so AllowCharge runs on every component even
                // after one refuses; any refusal drops the charge.
                chargeIsAllowed &= _chargableBuildings[i].AllowCharge(chargeAmount);
            }
            
            if (chargeIsAllowed)
            {
                _pendingChargeAmount = chargeAmount;
                Invoke("DelayedUpdateCharge", 0.2f);
            }
        }
    }

    private void DelayedUpdateCharge()
    {
        UpdateCharge(_pendingChargeAmount);
    }

    private void UpdateCharge(int chargeAmount)
    {
        int chargeAmountToForceFill = 0;
        if (ChargePercentageOnNext > 0)
        {
            // With MaxCharge 100 and 50 percent this gives 51; at a current charge of 20 the
            // amount becomes 31. If the current charge is already at or above that target, the
            // passed amount is kept.
            chargeAmountToForceFill = (int)(MaxCharge * ChargePercentageOnNext * 0.01f + 1);
            if (chargeAmountToForceFill > _currentCharge)
            {
                chargeAmount = chargeAmountToForceFill - _currentCharge;
            }
        }
        ChargePercentageOnNext = 0;

        // Keeps the charge at or below MaxCharge: current 90, amount 31, max 100 gives 10.
        if (_currentCharge + chargeAmount > MaxCharge)
        {
            chargeAmount = MaxCharge - _currentCharge;
        }
        
        _currentCharge += chargeAmount;
        
        bool capacityReached = _currentCharge >= MaxCharge;

        //for any charges, will call with the accumulated amount, but force capacity
        for (int i = 0; i < _chargableBuildings.Length; i++)
        {
            Chargeable chargeable = _chargableBuildings[i];

            chargeable.ChargeAmountUpdated(_currentCharge, chargeAmount, MaxCharge);
            
            if (capacityReached)
            {
                chargeable.ChargeCapacityReached();
            }
        }
        
        // A full charge resets to zero only after the components have seen it, and CancelInvoke
        // drops any pending delayed update on this component.
        if (capacityReached)
        {   
            _currentCharge = 0;
            CancelInvoke();
        }

        SVGameManager.RequestSaveUserBlob();
    }
    
    public void ForceChargeToFull()
    {
        InitChargerData();
        // Passes exactly the missing amount, but a pending ChargePercentageOnNext replaces it when
        // its target is above the current charge.
        UpdateCharge(MaxCharge - _currentCharge);
    }

    private void InitChargerData()
    {
        if (_chargerData == null)
        {
            SVDataScript dataScript = gameObject.GetComponent<SVDataScript>();
            _chargerData = dataScript.Data as IProtoChargeReceiver;
        }
    }
}
