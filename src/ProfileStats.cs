/*
 * Tracks daily coin and franchise totals and the best totals reached in any day, and saves them to
 * the user blob. Both current-value setters and the save path run UpdateMaxStats, which raises the
 * maxima and resets the daily totals once a new day has started. Each change requests a blob save.
 * The house, business and expansion counts are read live from other managers and are not stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProfileStats : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	/// <summary>
	/// The key constants hold the same strings that are written as literals in GetBlobDataToSave
	/// and RestoreFromBlobData.
	/// </summary>
	public const string BLOB_LAST_PLAY_TIME = "lastPlayTime";

	public const string BLOB_MAX_COINS = "dailyMaxCoins";

	public const string BLOB_MAX_FRANCHISE = "dailyMaxFranchises";

	public const string BLOB_CURRENT_COINS = "dailyCoins";

	public const string BLOB_CURRENT_FRANCHISES = "dailyFranchises";

	private int _currentCoinsProducedInADay;

	private int _currentFranchisesFunded;

	public static ProfileStats Instance
	{
		get
		{
			return SVSingleton<ProfileStats>.Get();
		}
	}

	public long LastPlayTime { get; private set; }

	public int MostCoinsProducedInADay { get; private set; }

	public int MostFranchisesFunded { get; private set; }

	public int CurrentCoinsProducedInADay
	{
		get
		{
			return _currentCoinsProducedInADay;
		}
		// UpdateMaxStats runs before the write so the old value reaches the maximum and a day
		// rollover zeroes the totals first. It runs again after the write so the new value can
		// become the maximum. Example: max 50, set 70 on the same day gives max 70.
		set
		{
			UpdateMaxStats();
			_currentCoinsProducedInADay = value;
			UpdateMaxStats();
		}
	}

	public int CurrentFranchisesFunded
	{
		get
		{
			return _currentFranchisesFunded;
		}
		set
		{
			UpdateMaxStats();
			_currentFranchisesFunded = value;
			UpdateMaxStats();
		}
	}

	public int NumHousesPlaced
	{
		get
		{
			return SVEntitiesManager.GetNumEntitiesOnWorldByGroupName("house");
		}
	}

	public int NumBusinessesPlaced
	{
		get
		{
			return SVEntitiesManager.GetNumEntitiesOnWorldByGroupName("business");
		}
	}

	public int NumExpansionsCompleted
	{
		get
		{
			return LandExpansionManager.GetCompletedExpansionCount();
		}
	}

	/// <summary>
	/// Registration lets the game manager call GetBlobDataToSave and RestoreFromBlobData.
	/// </summary>
	public void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary blobSaveDictionary = new BlobSaveDictionary();
		// Run first so a day that ended before the save writes zeroed daily totals and the new day
		// start.
		UpdateMaxStats();
		blobSaveDictionary.Add("lastPlayTime", LastPlayTime);
		blobSaveDictionary.Add("dailyMaxCoins", MostCoinsProducedInADay);
		blobSaveDictionary.Add("dailyMaxFranchises", MostFranchisesFunded);
		blobSaveDictionary.Add("dailyCoins", CurrentCoinsProducedInADay);
		blobSaveDictionary.Add("dailyFranchises", CurrentFranchisesFunded);
		return blobSaveDictionary;
	}

	/// <summary>
	/// Maxima are restored first, so the current setters compare against them. LastPlayTime is
	/// restored last, so the day check against the saved time happens on the next UpdateMaxStats
	/// call, such as a save.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		MostCoinsProducedInADay = membersAndValues.GetOrDefaultInt32("dailyMaxCoins", 0);
		MostFranchisesFunded = membersAndValues.GetOrDefaultInt32("dailyMaxFranchises", 0);
		CurrentCoinsProducedInADay = membersAndValues.GetOrDefaultInt32("dailyCoins", 0);
		CurrentFranchisesFunded = membersAndValues.GetOrDefaultInt32("dailyFranchises", 0);
		LastPlayTime = membersAndValues.GetOrDefaultInt64("lastPlayTime", 0L);
	}

	/// <summary>
	/// Writes to the backing fields, not the setters, so the reset does not call this method again.
	/// </summary>
	private void UpdateMaxStats()
	{
		if (CurrentCoinsProducedInADay > MostCoinsProducedInADay)
		{
			MostCoinsProducedInADay = CurrentCoinsProducedInADay;
			SVGameManager.RequestSaveUserBlob();
		}
		if (CurrentFranchisesFunded > MostFranchisesFunded)
		{
			MostFranchisesFunded = CurrentFranchisesFunded;
			SVGameManager.RequestSaveUserBlob();
		}
		long dayStart = SVTime.DayStartSeconds();
		// The day is new when its start is later than the stored time. The stored time then moves
		// to that start, so the reset happens at most once per day.
		if (dayStart > LastPlayTime)
		{
			_currentCoinsProducedInADay = 0;
			_currentFranchisesFunded = 0;
			LastPlayTime = dayStart;
			SVGameManager.RequestSaveUserBlob();
		}
	}
}
