/*
 * Holds the player's city name, quote and gender and saves them to the user blob. When the stored
 * city name is empty, CityName falls back to a localized default. Each set pushes the effective
 * name into the localizer as a global replacement and raises CityNameChanged. The manager also
 * reacts to level-ups, either by queuing a dialog or by granting reward loot directly. Static
 * helpers find the structures, cap increases and crafts whose level prerequisite equals a given
 * level.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

public class PlayerManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	public delegate void CityNameChangedHandler( string cityName );
	/// <summary>
	/// Receives the effective name, which is the default when the stored name is empty.
	/// </summary>
	public event CityNameChangedHandler CityNameChanged;

	public const string CITY_NAME = "cityName";
	public const string CITY_QUOTE = "cityQuote";
	public const string PLAYER_GENDER = "playerGender";

	/// <summary>
	/// Because the minimum check is strict, SetCityName accepts names of 1 to 20 characters.
	/// </summary>
	public const int NAME_MIN_CHAR_COUNT = 0;
	public const int NAME_MAX_CHAR_COUNT = 20;

	public static PlayerManager Instance
	{
		get { return SVSingleton<PlayerManager>.Get(); }
	}

	private string _cityName = string.Empty;
	public string CityName
	{
		get
		{
			return string.IsNullOrEmpty(_cityName) ? DefaultCityName : _cityName;
		}
		private set
		{
			_cityName = value;
			// UpdateLocalizer reads the CityName getter, so clearing the name makes the default
			// name the replacement.
			UpdateLocalizer();
			if ( CityNameChanged != null )
			{
				CityNameChanged( CityName );
			}
		}
	}

	/// <summary>
	/// When false, a level-up grants the reward loot immediately instead of queuing the level-up
	/// dialog.
	/// </summary>
	public bool enableLevelUpDialog = true;
	
	public string CityQuote { get; set; }
	public string PlayerGender { get; set; }
	
	/// <summary>
	/// A null or empty key gives an empty string; with useUnstatedText, an empty result is replaced
	/// by the "unspecified" text.
	/// </summary>
	public static string GetLocalizedGender(string genderLocKey, bool useUnstatedText = false)
	{
		string localizedGender = !string.IsNullOrEmpty(genderLocKey) ? ZLoc.T2("Dialogs", genderLocKey) : string.Empty;
		if (useUnstatedText && string.IsNullOrEmpty(localizedGender))
		{
			//Return the localized unstated text
			localizedGender = ZLoc.T2("Dialogs", "Profile_GenderUnspecified");
		}
		return localizedGender;
	}
	
	public string DefaultCityName
	{
		get { return LocHelper.TApp("DefaultCityName"); }
	}

	#region Mono Functions

	public void Awake()
	{
		//Register for user blob stuff here
		SVGameManager.Instance.RegisterComponentForUserBlob(this);

		// Unsubscribed again in OnDestroy.
		SVLevelManager.ReachLevel += ShowLevelUpDialog;
	}
	
	void Start ()
	{
		// Sets the global replacement even if no name was ever restored, so the default name is
		// used.
		UpdateLocalizer();
	}

	void OnDestroy()
	{
		SVLevelManager.ReachLevel -= ShowLevelUpDialog;
	}

	private void UpdateLocalizer()
	{
		//set a global replacement... it will apply to all languages...
		FastLocalizer localizer = ZLoc.instance as FastLocalizer;
		if (localizer != null)
		{
			localizer.SetGlobalReplacement(CITY_NAME, CityName);
		}
	}

	#endregion Mono Functions

	#region Functions

	/// <summary>
	/// The name must not be null, since its Length is read. A save is requested only when the name
	/// is accepted.
	/// </summary>
	public void SetCityName(string name)
	{
		var length = name.Length;
		if (NAME_MIN_CHAR_COUNT < length && length <= NAME_MAX_CHAR_COUNT)
		{
			CityName = name;
			SVGameManager.RequestSaveUserBlob();
		}
		else
		{
			Debug.LogError("PLAYER MANAGER ERROR ---------- Input length outside bounds, check the quest editor to ensure the min and max are set properly.");
		}
	}

	/// <summary>
	/// Reads the current level from SVLevelManager rather than from the level argument.
	/// </summary>
	void ShowLevelUpDialog(int level)
	{
		if (!enableLevelUpDialog)
		{
			// get just the loot
			ProtoLevel protoLevel = SVProtoDatabase.GetProtoLevelForLevel(SVLevelManager.Instance.Level);
			if (protoLevel is GameProtoLevel)
			{
			    var gameProtoLevel = (GameProtoLevel) protoLevel;
			    if (gameProtoLevel.rewardLoot != null)
			    {
                    InventoryHelper.AddItems(gameProtoLevel.rewardLoot, "Level Up Loot", HudResourceUpdateActionType.Instant);
                }
            }

            return;
		}
		
		// When the dialog is already open, nothing is queued and no loot is granted.
		if (SVUIManager.Instance.GetOpenDialog("LevelUpDialog") != null)
		{
			return;
		}
		
		// level just up? get the latest proto level
		SVUIManager.Instance.QueueDialogByProtoId("LevelUpDialog", delegate(GameObject dialog)
		{
			var gameProtoLevel = SVProtoDatabase.GetProtoLevelForLevel(SVLevelManager.Instance.Level) as GameProtoLevel;
			if (gameProtoLevel == null)
				return;

			ProtoCustomLevelUpDialog customLevelDialog = null;
			foreach (var cpd in SVProtoDatabase.GetDataByType<ProtoCustomLevelUpDialog>())
			{
				if (cpd.Value.level == SVLevelManager.Instance.Level)
				{
					customLevelDialog = cpd.Value;
					break;
				}
			}

			if (customLevelDialog == null)
				return;

			dialog.GetComponent<LevelUpDialog>().Setup(customLevelDialog, gameProtoLevel);

			MarketController.Instance.CheckForAndNotifyOfMarketUnlocks();
		});
	}

	/// <summary>
	/// Returns the amount of the first cap prerequisite that unlocks exactly at this level, or 0 if
	/// there is none. For example, with +2 at level 5 and +3 at level 8, level 8 gives 3.
	/// </summary>
	public static int GetCapIncrease(ProtoBuilding building, int level)
	{
		int capIncrease = 0;
		if (building.capPreReqs != null)
		{
			for (int i = 0, count = building.capPreReqs.Length; i < count; ++i)
			{
				var pc = building.capPreReqs[i];
				if (pc.plusCapPreReq != null && pc.plusCapAmount > 0 && JustUnlocked(pc.plusCapPreReq, level))
				{
					capIncrease = pc.plusCapAmount;
					break;
				}
			}
		}
		return capIncrease;
	}

	/// <summary>
	/// Festivals are included even when hidden from the market. A structure newly unlocked at this
	/// level is not also checked for cap increases, and each building is listed at most once per
	/// key.
	/// </summary>
	public static Dictionary<int, List<ProtoBuilding>> GetUnlockedItemsToShowOnLevelUp(int level)
	{
		// 0 = new structures unlocked, 1 = structures with unlocked cap increases
	    Dictionary<int, List<ProtoBuilding>> dictionaryToReturn = new Dictionary<int, List<ProtoBuilding>>();

		List<ProtoBuilding> newUnlockedStructures = new List<ProtoBuilding>();
		List<ProtoBuilding> newUnlockedCapIncreases = new List<ProtoBuilding>();
		
		foreach (var pb in SVProtoDatabase.GetDataByType<ProtoBuilding>())
		{
			ProtoBuilding proto = pb.Value;
			
			// only things shown in the market can be unlocked here, but festivals are always included
			bool AboutShowInMarket = proto.ShowInMarket();
			if (!AboutShowInMarket)
			{
				ProtoFestival chec = proto as ProtoFestival;
				if (chec != null)
				{
					AboutShowInMarket = true;
				}
			}
			
			if (AboutShowInMarket)
			{
				if (proto.purchasePreReq != null && JustUnlocked(proto.purchasePreReq, level))
				{
					newUnlockedStructures.Add(proto);
				}
				else if (proto.capPreReqs != null && proto.purchasePreReq.Met())
				{
					foreach (var pc in proto.capPreReqs)
					{
						if (pc.plusCapPreReq != null && pc.plusCapAmount > 0 && JustUnlocked(pc.plusCapPreReq, level))
						{							
							newUnlockedCapIncreases.Add(proto);
							break;
						}
					}
				}
			}
		}

		dictionaryToReturn.Add(0, newUnlockedStructures);
        dictionaryToReturn.Add(1, newUnlockedCapIncreases);

        return dictionaryToReturn;
    }
	
	/// <summary>
	/// Collects production options on ProtoCraft entries that unlock exactly at this level; option
	/// ids missing from the database are skipped.
	/// </summary>
	public static List<ProtoProductionOrderOption> GetUnlockedCraftsToShowOnLevelUp(int level)
	{
	    List<ProtoProductionOrderOption> newUnlockedCrafts = new List<ProtoProductionOrderOption>();
		
		foreach (var pb in SVProtoDatabase.GetDataByType<ProtoCraft>())
		{
			ProtoBuilding proto = pb.Value;
			var protoCraft = proto as ProtoCraft;

			if (protoCraft != null && protoCraft.productionOrderOptionIds != null)
			{
				foreach (string poId in protoCraft.productionOrderOptionIds)
				{
					ProtoProductionOrderOption option = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(poId);
					if (option != null && JustUnlocked(option.unlockPrereq, level))
					{
						newUnlockedCrafts.Add(option);
					}
				}
			}
		}
		
		return newUnlockedCrafts;

	}
	/// <summary>
	/// True only for a Level prerequisite whose Count equals the level; for example, Count 12
	/// matches level 12 but not level 13.
	/// </summary>
	private static bool JustUnlocked(IProtoRequirement prereq, int level)
	{
		bool isLevelPreReq = prereq.Kind == PreReqKind.Level;
		int reqValue = prereq.Count;
		bool justUnlockedAtLevel = reqValue == level;
		
		return isLevelPreReq && justUnlockedAtLevel;
	}

	#endregion //Functions

	#region User Blob Stuff

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary retVal = new BlobSaveDictionary();

		// Saves the effective name, so the default name is stored when none was set.
		retVal.Add(CITY_NAME, CityName);
		retVal.Add(CITY_QUOTE, CityQuote);
		retVal.Add(PLAYER_GENDER, PlayerGender);

		return retVal;
	}

	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		// Goes through the private setter, so the localizer is updated and CityNameChanged fires.
		// A missing key gives an empty name, which then falls back to the default.
		CityName = membersAndValues.GetOrDefaultString(CITY_NAME, string.Empty);
		CityQuote = membersAndValues.GetOrDefaultString(CITY_QUOTE, string.Empty);
		PlayerGender = membersAndValues.GetOrDefaultString(PLAYER_GENDER, string.Empty);
	}

	#endregion
}
