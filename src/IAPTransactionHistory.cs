/*
 * Keeps a saved record of the oldest and newest purchase seen. When the store's transaction
 * history is fetched, purchases outside that date range are granted and recorded, and those within
 * it are skipped. The two ends are saved and restored through the user blob callbacks as JSON
 * strings. A fetch runs on FTUE completion, on start when a marker file from an earlier request
 * exists, or on direct request, and its result comes back through OnGetTransactionHistory, which
 * also deletes the marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using UnityEngine;

using Wellezo.Core;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.UnityUtil;
using Wellezo.Core.ZLogger;
using Wellezo.Payments.IAP;

#pragma warning disable 0436

public class IAPTransactionHistory : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	/// <summary>
	/// Created in Start and used by GrantAdjustments.
	/// </summary>
	private Logger _logger;
	private static IAPTransactionHistory _instance;
	private Coroutines _coroutines;
	
	/// <summary>
	/// Earliest and latest dated transactions given to Add or restored from the blob; each is null
	/// until set.
	/// </summary>
	private IAPTransaction _oldestTransaction;
	private IAPTransaction _newestTransaction;

	/// <summary>
	/// Marker file path under persistentDataPath, set in Awake; the file's existence means a
	/// history refresh is pending.
	/// </summary>
	private string kRefreshTransactionHistoryFilepath;
	// Flag to keep track of refreshing transaction history
	private bool _busyRefreshingTransactionHistory;

	private IInAppPurchase InAppPurchase
	{
		get
		{
			return Locator<IInAppPurchaseLocator>.Instance.InAppPurchase;
		}
	}
	
	/// <summary>
	/// Creates a bare GameObject carrying this component when none exists; its Awake also assigns
	/// _instance.
	/// </summary>
	static public IAPTransactionHistory Instance
	{
		get
		{
			if(_instance == null)
			{
				GameObject go = new GameObject();
				_instance = go.AddComponent<IAPTransactionHistory>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// The marker path must be built here because Start checks it.
	/// </summary>
	public void Awake()
	{
		// Reset transaction history
		_busyRefreshingTransactionHistory = false;

		// register for user blob callbacks
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
		
		// set current instance so only one exists at a time
		_instance = this;
	
		// Setting the blob refresh location
		kRefreshTransactionHistoryFilepath = Path.Combine (Application.persistentDataPath, "cityville_rthisty.json");
	}
	
	/// <summary>
	/// Subscribes to the history result and FTUE events, then refreshes at once if a marker file
	/// was left for this launch.
	/// </summary>
	private void Start()
	{
		_logger = new Logger(typeof(IAPTransactionHistory));

		_coroutines = Locator<ICoroutinesLocator>.Instance.Coroutines;
		
		InAppPurchase.OnGetTransactionHistory += OnGetTransactionHistory;
		SVGameNotifications.FTUEComplete += OnFTUEComplete;

		if (File.Exists (kRefreshTransactionHistoryFilepath)) 
		{
			RefreshTransactionHistory (false);
		}
	}
	
	private void OnDestroy()
	{
		InAppPurchase.OnGetTransactionHistory -= OnGetTransactionHistory;
		SVGameNotifications.FTUEComplete -= OnFTUEComplete;
	}
	
	/// <summary>
	/// With true, it only ensures the marker file exists, so the refresh happens in Start on the
	/// next launch; the stream from File.Create is disposed at once so the file is not held open.
	/// With false, it starts a refresh unless one is already running, so calls made while busy are
	/// dropped.
	/// </summary>
	public void RefreshTransactionHistory(bool onNextGameStart)
	{
		if (onNextGameStart) 
		{
			// create a file on the device that will be checked when initializing check it on next app launch
			if (!File.Exists (kRefreshTransactionHistoryFilepath)) 
			{
				File.Create (kRefreshTransactionHistoryFilepath).Dispose();
			}
		} 
		else if(!_busyRefreshingTransactionHistory)
		{
			StartCoroutine(DoRefreshTransactionHistory());
		}
	}
	
	/// <summary>
	/// Polls frame by frame, first for the purchase service to initialize and then for the history
	/// request to finish executing. The busy flag covers the whole span. The history itself arrives
	/// through OnGetTransactionHistory, not here.
	/// </summary>
	private IEnumerator DoRefreshTransactionHistory() 
	{
		// Set busy flag
		_busyRefreshingTransactionHistory = true;

		while(!InAppPurchase.IsInitialized)
		{
			yield return null;
		}

		// Get Transaction history from android or iOS
		TransactionHistoryRequest request = new TransactionHistoryRequest ();
		CoroutineEnumerator coroutineEnum = _coroutines.Begin(InAppPurchase.GetTransactionHistory (request));

		while (!coroutineEnum.Executed) 
		{
			yield return null;
		}

		// Clear flag
		_busyRefreshingTransactionHistory = false;
	}
	
	/// <summary>
	/// The range widens only on strictly earlier or later dates, so an equal date leaves both ends
	/// unchanged, and the first transaction becomes both ends. A save is requested for every
	/// accepted transaction, even when the range did not change.
	/// </summary>
	public void Add(IAPTransaction transaction)
	{
		// Transactions without ids should be ignored
		if(transaction.TransactionId == null)
		{
			return;
		}
		
		if(_oldestTransaction == null || DateTime.Compare(transaction.Date, _oldestTransaction.Date) < 0)
		{
			_oldestTransaction = transaction;
		}
		
		if(_newestTransaction == null || DateTime.Compare(transaction.Date, _newestTransaction.Date) > 0 )
		{
			_newestTransaction = transaction;
		}
		
		SVGameManager.RequestSaveUserBlob();
	}
	
	/// <summary>
	/// A missing end is saved as an empty string under its key.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary dict = new BlobSaveDictionary();
		dict.Add("Oldest", GetTransactionBlobData(_oldestTransaction));
		dict.Add("Newest", GetTransactionBlobData(_newestTransaction));
		return dict;
	}
	
	/// <summary>
	/// Uses the same exact date pattern that RestoreTransactionFromBlob parses, with Z as a
	/// literal.
	/// </summary>
	private string GetTransactionBlobData(IAPTransaction transaction)
	{
		if(transaction == null)
		{
			return string.Empty;
		}
		
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("transaction_id", transaction.TransactionId);
		json.Add("item_code", transaction.ItemCode);
		json.Add("platform", transaction.Platform);
		
		//'Z' is replaced with the single quoted escaped version of 'Z' otherwise it tries to parse tostring in time with timezone
		string dateString = transaction.Date.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
		json.Add("date", dateString);
		
		return Json.Serialize(json);
	}

	// the transaction history could be from some time in past, if the user was previously logged into the game. restore the transaction history
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		// don't restore if we are visiting a neighbor
		if(SVVisitModeManager.VisitMode)
		{
			return;
		}
	
		// Each end is restored on its own and is null when its key is absent or unreadable.
		_oldestTransaction = RestoreTransactionFromBlob("Oldest", membersAndValues);
		_newestTransaction = RestoreTransactionFromBlob("Newest", membersAndValues);
	}
	
	/// <summary>
	/// Returns null when the key is absent or the stored string is not a JSON object. Missing
	/// fields become null, and a missing or unparsable date falls back to the current UTC time.
	/// </summary>
	private IAPTransaction RestoreTransactionFromBlob(string transactionName, Dictionary<string, object> membersAndValues)
	{
		if(!membersAndValues.ContainsKey(transactionName))
		{
			return null;
		}
		
		// The cast requires each end to be stored as a string.
		string jsonTransactionData = (string)membersAndValues[transactionName];
		Dictionary<string, object> transactionJson = Json.Deserialize(jsonTransactionData) as Dictionary<string, object>;
		if(transactionJson == null)
		{
			return null;
		}
		
		IAPTransaction transaction = new IAPTransaction();
		transaction.TransactionId = transactionJson.GetString("transaction_id", null);
		transaction.ItemCode = transactionJson.GetString("item_code", null);
		transaction.Platform = transactionJson.GetString("platform", null);
		
		// ios transactions look like xcode completeTransaction
		// android transaction processed on the server similar ios
		
		CultureInfo culture = CultureInfo.InvariantCulture;
		// 'Z' is replaced with the single quoted escaped version of 'Z' otherwise it tries to parse tostring in time with timezone
		DateTime date = DateTime.Now;
		string dateString = transactionJson.GetString("date", null);
		// Example is: "2012-10-18T22:35:16Z"
		if(DateTime.TryParseExact(dateString, "yyyy-MM-dd'T'HH:mm:ss'Z'", culture, DateTimeStyles.None, out date)) 
		{
			transaction.Date = date;
		} 
		else
		{
			Debug.LogError ("Could not deserializer IAPTransaction date string");
			transaction.Date = DateTime.UtcNow;
		}

		return transaction;
	}
	
	/// <summary>
	/// An entry counts as new when no full range is stored yet, or when its date is strictly before
	/// the oldest or after the newest; entries on or between the ends are skipped. When the
	/// GrantSynchedIAPHistory runtime setting is true, which is the default, each new entry with a
	/// known product id is recorded and its adjustments granted.
	/// </summary>
	private void OnGetTransactionHistory(object sender, GetTransactionHistoryEventArgs e)
	{
		// only persist transactions outside the range we already have so we don't grant the player the item twice
		List<TransactionHistory> newTransactions = new List<TransactionHistory>();
		// Example: with a stored range of 1 to 5 March, entries dated 28 February and 7 March
		// pass, and one dated 3 March does not.
		foreach(TransactionHistory transaction in e.TransactionsHistory)
		{
			bool isPersistedTransation = false;
			
			if(_oldestTransaction != null && _newestTransaction != null)
			{
				if(DateTime.Compare(transaction.TransactionDate, _oldestTransaction.Date) < 0)
				{
					isPersistedTransation = true;
				}
				
				if(DateTime.Compare(transaction.TransactionDate, _newestTransaction.Date) > 0 )
				{
					isPersistedTransation = true;
				}
			}
			else
			{
				isPersistedTransation = true;
			}
			
			if(isPersistedTransation)
			{
				newTransactions.Add(transaction);
			}
		}
		
		// grants "in between" transactions and persists history
		bool grantSynchedIABHistory = SVZRuntime.GetOrDefault ("GrantSynchedIAPHistory", true);		
		if(grantSynchedIABHistory)
		{
			foreach(TransactionHistory transaction in newTransactions)
			{
				PurchasableItem item = null;
				// Entries whose product id is not in the store table are logged and neither
				// recorded nor granted.
				if(!InAppPurchase.PurchasableItemsByProductId.TryGetValue(transaction.ProductId, out item))
				{
					Debug.LogError(string.Format("Could not get purchasable item by product id - {0}", transaction.ProductId));
					continue;
				}
				
				// add transaction to list of previous transactions
				IAPTransaction iapTransaction = IAPTransaction.Create(transaction);
				// Add widens the range as entries are processed, but every new-entry decision was
				// already made against the old range.
				Add(iapTransaction);
				
				// persist any adjustments
				GrantAdjustments(item);
			}
		}
		
		// delete refresh file for next time
		if (File.Exists (kRefreshTransactionHistoryFilepath))
		{
			// Deleted whether or not anything was granted, including when granting is turned off.
			File.Delete (kRefreshTransactionHistoryFilepath);
		}
	}

	// refresh transaction history on FTUE complete
	private void OnFTUEComplete()
	{
		RefreshTransactionHistory (false);
	}
	
	/// <summary>
	/// Adds each adjustment straight to the Currency inventory, casting the amount to int; if that
	/// inventory is missing, every adjustment is logged and skipped.
	/// </summary>
	private void GrantAdjustments(PurchasableItem item)
	{
		// give the user the inventory based on their purchase
		SVInventoryManager inventoryManager = SVInventoryManager.Instance;
		IInventory cashInventory = inventoryManager.GetInventory("Currency");
		
		Dictionary<string, long> adjustments = item.Adjustments;
		foreach(KeyValuePair<string, long> itemAmountKeyPair in adjustments)
		{
			if(cashInventory == null)
			{
				_logger.Error("Cannot grant adjustment to User. Unable to find inventory by it's key:{0}", itemAmountKeyPair.Key);
				continue;
			}
			string itemID = itemAmountKeyPair.Key.ToString();
			int amount = (int)itemAmountKeyPair.Value;
			cashInventory.Add(itemID, amount, "History-Restored InAppPurchase Grant", true);
		}
	}
}
