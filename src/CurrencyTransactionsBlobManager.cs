using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.UnityUtil;

/// <summary>
/// The ledger of the player's purchases and sales: every change of a currency (coins, cash,
/// goods) is recorded with its amount after the change, the change, its reason and time, in the
/// player's own "CurrencyTransactions" blob in the data folder (the newest kMaxTransactions kept).
/// Changes while visiting another city are not the player's and are not recorded.
/// </summary>
public class CurrencyTransactionsBlobManager : MonoBehaviour
{
	private const string kBlobNamePrefix = "CurrencyTransactions_";
	private const int kMaxTransactions = 500;

	private List<object> _transactions;
	private string _loadedForPlayerId;
	private bool _dirty;

	private void Awake()
	{
		SVEngineNotifications.ResourceChanged += OnResourceChanged;
	}

	private void OnDestroy()
	{
		SVEngineNotifications.ResourceChanged -= OnResourceChanged;
		Write();
	}

	private void OnResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		if (delta == 0 || SVVisitModeManager.VisitMode || !IsCurrency(itemName))
		{
			return;
		}
		if (SVInventoryManager.Instance != null && inventoryName != null && inventoryName != SVInventoryManager.Instance.CurrencyInventoryName)
		{
			return;
		}
		EnsureLoaded();
		Dictionary<string, object> transaction = new Dictionary<string, object>();
		transaction["item"] = itemName;
		transaction["amount"] = amount;
		transaction["delta"] = delta;
		transaction["reason"] = reason;
		transaction["time"] = SVTime.CurrentUnix();
		_transactions.Add(transaction);
		if (_transactions.Count > kMaxTransactions)
		{
			_transactions.RemoveRange(0, _transactions.Count - kMaxTransactions);
		}
		_dirty = true;
	}

	private static bool IsCurrency(string itemName)
	{
		return itemName != null
			&& (itemName == InventoryHelper.COINS_ITEM_NAME || itemName == InventoryHelper.HC_ITEM_NAME || itemName == InventoryHelper.GOODS_ITEM_NAME);
	}

	private void LateUpdate()
	{
		Write();
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			Write();
		}
	}

	private void EnsureLoaded()
	{
		string playerId = SVGameManager.PlayerIDString;
		if (_transactions != null && _loadedForPlayerId == playerId)
		{
			return;
		}
		Write();
		_loadedForPlayerId = playerId;
		_transactions = new List<object>();
		SVBlobIO blob = new SVBlobIO(kBlobNamePrefix + playerId, true);
		if (blob.IsValid())
		{
			blob.ReadContentsFromLocalStorageImmediate(true);
			List<object> stored = Json.Deserialize(blob.Contents ?? string.Empty) as List<object>;
			if (stored != null)
			{
				_transactions = stored;
			}
		}
	}

	private void Write()
	{
		if (!_dirty || _transactions == null)
		{
			return;
		}
		_dirty = false;
		SVBlobIO blob = new SVBlobIO(kBlobNamePrefix + _loadedForPlayerId, true);
		blob.Contents = Json.Serialize(_transactions);
		blob.WriteContentsToLocalStorageImmediate();
	}
}
