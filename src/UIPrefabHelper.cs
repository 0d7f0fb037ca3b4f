using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Where the shared UI prefabs and icons are: action bar buttons, cost displays, toasts, and the
/// sprite names of common icons. Prefabs load through SVAssetManager from their Resources paths;
/// a missing one is logged there and comes back null.
/// </summary>
public static class UIPrefabHelper
{
	private const string ACTION_BAR_BUTTONS = "UIPrefabs/ActionBar/";
	private const string TOASTS = "UIPrefabs/Toasts/";

	public const string GoodsIconName = "icon_goods";
	public const string CoinIconName = "icon_coin";
	public const string HeartsIconName = "icon_hearts";
	public const string TimeIconName = "icon_time";
	public const string SpecialistIconName = "icon_specialist";
	public const string BusinessCoinBoostIconName = "icon_boost_coin";
	public const string DecoPopulationBoostIconName = "icon_boost_population";

	/// <summary>
	/// Seconds the camera takes to centre on a building.
	/// </summary>
	public const float CenterCameraAnimationSeconds = 0.5f;

	public static GameObject HarvestActionBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonHarvest");
	}

	public static GameObject FinishActionBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonFinish");
	}

	public static ActionBarAmountTimeButton SupplyActionBarButtonPrefab()
	{
		return SVAssetManager.Load<ActionBarAmountTimeButton>(ACTION_BAR_BUTTONS + "ActionBarButtonGoodsSupply");
	}

	public static GameObject NextActionBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonNext");
	}

	public static GameObject RushActionBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonRush");
	}

	public static GameObject UpgradeActionBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonUpgrade");
	}

	public static GameObject FranchiseManageBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonFranchiseManage");
	}

	public static GameObject FranchiseRemoveBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonFranchiseRemove");
	}

	public static GameObject FranchiseRemindBarButtonPrefab()
	{
		return SVAssetManager.Load<GameObject>(ACTION_BAR_BUTTONS + "ActionBarButtonFranchiseRemind");
	}

	public static GameObject CostDisplayPrefab
	{
		get { return SVAssetManager.Load<GameObject>("UIPrefabs/CostDisplay"); }
	}

	public static GameObject CostDisplayPrefabNoHeader
	{
		get { return SVAssetManager.Load<GameObject>("UIPrefabs/CostDisplayNoHeader"); }
	}

	public static GameObject SpecialistRewardPrefab
	{
		get { return SVAssetManager.Load<GameObject>("UIPrefabs/SpecialistReward"); }
	}

	public static BuildingVisualizationPrefabHolder BuildingVisualizationAnimationPrefab
	{
		get { return SVAssetManager.Load<BuildingVisualizationPrefabHolder>("UIPrefabs/BuildingVisualizationAnimation"); }
	}

	/// <summary>
	/// Adds a mini profile (a player's picture and name) inside the container widget, fitted to
	/// it; null when the prefab cannot be made.
	/// </summary>
	public static MiniProfile AddMiniProfile(UIWidget container)
	{
		GameObject prefab = SVAssetManager.Load<GameObject>("UI/MiniProfile");
		if (container == null || prefab == null)
		{
			return null;
		}
		GameObject profileObject = NGUITools.AddChild(container.gameObject, prefab);
		UIWidget widget = profileObject.GetComponent<UIWidget>();
		if (widget != null)
		{
			UIHelper.SetAnchors(widget, container);
		}
		return profileObject.GetComponent<MiniProfile>();
	}

	/// <summary>
	/// The shader that fades building models at the edges of UI panels.
	/// </summary>
	public static Shader ClipBuildingsInUIShader
	{
		get { return Shader.Find("Unlit/ClipBuildingsInUI"); }
	}

	/// <summary>
	/// Puts up the toast made from UIPrefabs/Toasts/(toastId)Toast; null when it cannot be made.
	/// </summary>
	public static SVToaster SpawnToast(string toastId)
	{
		if (SVUIManager.Instance == null)
		{
			return null;
		}
		GameObject prefab = SVAssetManager.Load<GameObject>(TOASTS + toastId + "Toast");
		return SVUIManager.Instance.CreateUIElement<SVToaster>(prefab);
	}

	/// <summary>
	/// A toast with a title, a description and an icon, for that many seconds.
	/// </summary>
	public static SVToaster ShowInfoToaster(string title, string description = null, float seconds = 3f, string iconName = null)
	{
		SVToaster toaster = SpawnToast("Info");
		if (toaster != null)
		{
			toaster.SetContent(title, description, seconds, iconName);
		}
		return toaster;
	}

	/// <summary>
	/// The toast that tells the player chat and social features are down for maintenance.
	/// </summary>
	public static SVToaster ShowMDSToaster(float seconds)
	{
		return ShowInfoToaster(ZLoc.T("Dialogs", "MDSToaster_Title"), ZLoc.T2("Dialogs", "MDSToaster_Description"), seconds);
	}

	/// <summary>
	/// Puts a dark full-screen background behind the dialog (its modal dimmer).
	/// </summary>
	public static void AddModalBackground(SVDialog dialog)
	{
		if (dialog == null || dialog.ModalDimmer != null || SVUIManager.Instance == null)
		{
			return;
		}
		string spriteName = dialog.modalShroudSpriteName;
		UIAtlas atlas = SVUIManager.Instance.GetAtlasForSpriteName(spriteName);
		UISprite background = NGUITools.AddSprite(dialog.gameObject, atlas, spriteName, int.MaxValue);
		background.name = "ModalBackground";
		Vector3 size = SVUIManager.Instance.FullScreenDimensions;
		background.SetDimensions(Mathf.CeilToInt(size.x) + 100, Mathf.CeilToInt(size.y) + 100);
		background.depth = -1;
		background.color = Color.black;
		background.alpha = 0.75f;
		dialog.ModalDimmer = background;
	}
}
