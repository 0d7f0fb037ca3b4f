/*
 * Tracks the resources this building grants, using the IProtoResourceGranter found on its
 * SVDataScript component, and announces every change through a static event. The grantToCap flag
 * picks one of two modes. When it is set, adding and removing change the granted amounts directly.
 * Otherwise, additions build up as per-item percent bonuses on top of the base amounts, limited by
 * per-item maximums. Start or the first change loads the base and max amounts. Every write of the
 * granted list goes through SetGrantedResources, which raises GrantedResourcesChanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Next.ConvenienceActions.EnvironmentQueries;
using Next.UI.Screens;


public class ResourceGranterBuilding : MonoBehaviour
{
	/// <summary>
	/// Raised with this building after every update of the granted list, including Reset.
	/// </summary>
	public static event Action<ResourceGranterBuilding> GrantedResourcesChanged;

	ProtoItemAmount [] _lastSetResources;
	ProtoItemAmount [] _maxResources;
	/// <summary>
	/// Holds percentages rather than item counts. It starts empty so lookups and loops work before
	/// any bonus exists.
	/// </summary>
	ProtoItemAmount [] _percentBonuses = new ProtoItemAmount [0];

	/// <summary>
	/// Stays true until the first SetGrantedResources call. While it is true, Start and the add and
	/// remove methods load from the data script first.
	/// </summary>
	bool _addAtStart = true;
	IProtoResourceGranter _data;
	/// <summary>
	/// Resolved lazily and cached once found. If the component or interface is missing, it stays
	/// null and is looked up again on every access.
	/// </summary>
	IProtoResourceGranter Data {
		get {
			if (_data == null)
			{
				SVDataScript svc = gameObject.GetComponent<SVDataScript>();
				if (svc != null)
				{
					_data = svc.Data as IProtoResourceGranter;
				}
			}
			return _data;
		}
	}

	public bool UpdateItemCap {
		get {
			return (Data != null && Data.grantToCap);
		}
	}

	void Start() {
		if (_addAtStart)
			SetFromDataScript();
	}

    /// <summary>
    /// Resets only while the inventory manager singleton still exists, so the change event fires
    /// with a null list.
    /// </summary>
    void OnDestroy()
    {
        if (SVInventoryManager.Instance != null)
        {
            Reset();
        }
    }

	public int GetChangeInBonus(int percentChange, string itemName) {
		int preChange = GetItemCount(itemName);
		float preBonus = GetPercentBonus(itemName);
		// Works from the current granted count, not the base. Example: count 10, bonus 15, change
		// 10 gives ceil(2.5)=3 minus ceil(1.5)=2, which is 1.
		int change = Mathf.CeilToInt(0.01f * (preBonus + percentChange) * preChange) - Mathf.CeilToInt(0.01f * preBonus * preChange);
		return change;
	}
	
	public int GetItemCount(string itemName) {
		return _lastSetResources.GetItemCount(itemName);
	}

	public int GetItemCountWithBonus(string itemName, int amountWithoutBonus) {
		// The bonus comes from the base data amount, not amountWithoutBonus. Example: base 20 at
		// 15% gives ceil(3.0)=3.
		int bonus = Mathf.CeilToInt(0.01f * _percentBonuses.GetItemCount(itemName) * GetBaseItemCount(itemName));

		return (amountWithoutBonus + bonus);
	}

	public int GetPercentBonus(string itemName) {
		ProtoItemAmount percentBonus = _percentBonuses.FindItemAmount(itemName);
		// Clamps the stored bonus to the percent that reaches the max amount.
		return (percentBonus == null) ? 0 : Mathf.Min(percentBonus.amount, GetMaxPercent(itemName));
	}

	public int GetMaxPercent(string itemName) {
		int baseCount = GetBaseItemCount(itemName);
		return GetPercent(baseCount, GetMaxItemCount(itemName));
	}

	public static int GetPercent(float baseCount, float currentCount) {
		// Example: base 20 and max 30 give ceil(100*10/20)=50.
		return Mathf.CeilToInt(100f * (currentCount - baseCount) / baseCount);
	}

	public int GetMaxItemCount(string itemName) {
		return _maxResources.GetItemCount(itemName);
	}

	public int GetBaseItemCount(string itemName) {
		return Data.grantedResources.GetItemCount(itemName);
	}

	public int GetBonusItemCount(string itemName) {
		return GetItemCount(itemName) - GetBaseItemCount(itemName);
	}

	public float GetPctOfMaxItemCount(string itemName) {
		// Reads the cached field rather than the property, so Data must already have been
		// resolved.
		int baseResource = _data.grantedResources.GetItemCount(itemName);
		if (baseResource == 0)
		{
			Debug.LogError("We shouldn't try to get the pct of a resource this granter doesn't give");
			return 0;
		}
		int maxResource = GetMaxItemCount(itemName);
		if (maxResource == 0)
		{
			Debug.LogError("We shouldn't try to get the pct of a resource without a max");
			return 0;
		}
		// Example: base 20, max 30 and current 25 give 5/10=0.5.
		return (float)(GetItemCount(itemName) - baseResource) / (float)(maxResource - baseResource);
	}
	
	public void SetGrantedResources(params ProtoItemAmount [] resources)
	{
		// Only the first call copies the max amounts. Later calls keep them.
		if (_addAtStart)
		{
			if (Data == null)
			{
				Debug.LogError("null Data " + gameObject.name);
			}
			else
				_maxResources = Data.grantedResourcesMax;
		}
		_addAtStart = false;
		UpdateGrantedResources(resources);
	}

	public void SetFromDataScript()
	{
		if (Data != null)
		{
			_maxResources = Data.grantedResourcesMax;
			SetGrantedResources(Data.grantedResources);
		}
		
	}

	public void AddGrantedResources(string itemName, int amount)
	{
		if (_addAtStart)
		{
			SetFromDataScript();
		}
		List<ProtoItemAmount> grantedResources = _lastSetResources == null ? new List<ProtoItemAmount>() : new List<ProtoItemAmount>(_lastSetResources);
		bool addedToList = false;

		// In bonus mode the granted list is passed back unchanged, which still raises the change
		// event.
		if (!UpdateItemCap) {
		// add the percent to resources granted for the item
			for(int i = 0; i < _percentBonuses.Length; ++i) {
				if (_percentBonuses[i].item == itemName) {
					// Changes the existing entry in place. There is no break, so every matching
					// entry gets the amount.
					_percentBonuses[i].amount += amount; 
					addedToList = true;
				}
			}
			if (addedToList == false) {
				var percentBonuses = _percentBonuses == null ? new List<ProtoItemAmount>() : new List<ProtoItemAmount>(_percentBonuses);
				percentBonuses.Add(new ProtoItemAmount(itemName, amount));
				_percentBonuses = percentBonuses.ToArray();
			}

			// A negative total is set to zero and logged.
			if (_percentBonuses.GetItemCount(itemName) < 0)
			{
				_percentBonuses.FindItemAmount(itemName).amount = 0;
				Debug.LogError("ResourceGranterBuilding: Negative percent bonus for " + itemName + " on "+ name);
			}
		}
		else {
		// find the index for an item in the list for an item
			for(int i = 0; i < grantedResources.Count; ++i) {
				if (grantedResources[i].item == itemName) {
					int newBuildingAmount = amount;
					grantedResources[i] = new ProtoItemAmount(itemName, grantedResources[i].amount + newBuildingAmount);					
					addedToList = true;
					break;
				}
			}
		
			if (addedToList == false) {
				grantedResources.Add(new ProtoItemAmount(itemName, amount));
			}
		}

		SetGrantedResources (grantedResources.ToArray ());
	}

	public bool RemoveGrantedResources(string itemName, int amount)
	{
		if (_addAtStart)
		{
			SetFromDataScript();
		}
		List<ProtoItemAmount> grantedResources = _lastSetResources == null ? new List<ProtoItemAmount>() : new List<ProtoItemAmount>(_lastSetResources);
		bool removed = false;

		if (!UpdateItemCap) {
			// In bonus mode, removing is a negative add and always reports success.
			AddGrantedResources(itemName, -amount);
			removed = true;
		} else {
			for(int i = 0; i < grantedResources.Count; ++i) {
				if (grantedResources[i].item == itemName) {
					int newAmount = grantedResources[i].amount - amount;
					// Example with 5 granted: removing 3 stores 2, removing 5 drops the entry, and
					// removing 6 breaks without any change, so the method logs and returns false.
					if (newAmount > 0)
					{
						grantedResources[i] = new ProtoItemAmount(itemName, newAmount);
					}
					else
					{
						// We don't have enough, so fail out
						if (newAmount < 0)
						{
							break;
						}
						// The new value would be zero, so remove it from the total list since they don't actually take up an item spot
						grantedResources.RemoveAt(i);
					}
					SetGrantedResources (grantedResources.ToArray ());
					removed = true;
					break;
				}
			}
			
			if (removed == false) {
				int currentAmount = _lastSetResources != null ? _lastSetResources.GetItemCount(itemName) : 0;
				Debug.LogError("Not enough " + itemName + " resources to adjust granted resources! Current resources has " + currentAmount + " and tried to remove " + amount);
			}
		}
		return removed;
	}

	public void Reset()
	{
		_addAtStart = false;
		_maxResources = null;

		// A null list makes GetGrantedResources return null.
		SetGrantedResources(null);
	}
	
	private void UpdateGrantedResources(ProtoItemAmount [] resources)
	{
		_lastSetResources = resources;

		if (GrantedResourcesChanged != null)
		{
			GrantedResourcesChanged(this);
		}
	}
	
	public ProtoItemAmount [] GetGrantedResources()
	{
		PushbackEventTarget target = GetComponent<PushbackEventTarget>();
		// Returns null when nothing has been set, or when the PushbackEventTarget on this object
		// is locked out.
		if (_lastSetResources == null || (target != null && target.IsLockedOut))
		{
			return null;
		}
		ProtoItemAmount [] items = new ProtoItemAmount[_lastSetResources.Length];
		
		for(int i = 0; i < _lastSetResources.Length; ++i) {
			// Copies each entry so the bonus adjustment leaves the stored amounts alone.
			ProtoItemAmount dataCopy = new ProtoItemAmount(_lastSetResources[i]);

			if (!UpdateItemCap) {
				dataCopy.amount = GetItemCountWithBonus(dataCopy.item, dataCopy.amount);
				if (_maxResources != null)
				{
					int maxItemAmount = _maxResources.GetItemCount(dataCopy.item);
					// A max of zero means no cap.
					if (maxItemAmount > 0)
						dataCopy.amount = Mathf.Min(dataCopy.amount, maxItemAmount);
				}
			}
			
			items[i] = dataCopy;
		}
		return items;
	}
	
	public int GetAmountCanAdd(string itemName, int amount)
	{
		int allowedAmount = InventoryHelper.AmountOfItemCanAdd(itemName, amount);
		int maxAmount = _maxResources.GetItemCount(itemName);
		if (_lastSetResources != null)
		{
			int currentAmount = _lastSetResources.GetItemCount(itemName);
			// Returns 0 when the count already equals a nonzero max. Otherwise the remaining room
			// caps what the inventory allows. Example: max 10, current 7 and an inventory
			// allowance of 5 give 3. If no room is positive, the inventory allowance is returned
			// as is.
			if (maxAmount != 0 && maxAmount == currentAmount)
			{
				return 0;
			}
			maxAmount -= currentAmount;
		}
		if (maxAmount > 0)
		{
			allowedAmount = Mathf.Min(allowedAmount, maxAmount);
		}
		return allowedAmount;
	}
}
