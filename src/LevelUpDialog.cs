using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shown when the player reaches a level (PlayerManager queues it as "LevelUpDialog"). It shows the
/// level, what the level unlocks (new market buildings, raised building caps and new crafts, or,
/// for a custom level-up of type UnlockedFeatures, the custom record's features) and the level's
/// reward loot, which the player gets when the dialog goes away. While it is open the peeps
/// celebrate. Collecting flies the new buildings to the market button before the dialog closes. A
/// custom level-up record can rename the button and name a building the camera pans to once the
/// dialog has closed, tapping it when autoTapAfterPan is set.
/// </summary>
public class LevelUpDialog : CityUIDialog
{
	private const string kLootReason = "Level Up Loot";
	private const string kNewBuildingLocKey = "LevelUp_NewBuilding";
	private const string kCapIncreaseLocKey = "LevelUp_CapIncrease";
	private const float kFlyToMarketSeconds = 0.75f;

	// LevelUpItemCell types: 0 new building, 1 raised cap, 3 craft item; features have no cell data.
	private const int kCellTypeNewBuilding = 0;
	private const int kCellTypeCapIncrease = 1;
	private const int kCellTypeCraft = 3;

	[SerializeField]
	protected UILabel _levelLabel;

	[SerializeField]
	protected UILabel _buttonLabel;

	[SerializeField]
	protected SVButtonCallDelegate _collectButtonDelegate;

	[SerializeField]
	protected CityUIGrid _unlocksGrid;

	[SerializeField]
	protected GameObject _unlockCellPrefab;

	[SerializeField]
	protected LevelUpRewardsHolder _rewardsHolder;

	private int _level;
	private GameProtoLevel _protoLevel;
	private ProtoCustomLevelUpDialog _customDialog;
	private readonly List<LevelUpItemCell> _newBuildingCells = new List<LevelUpItemCell>();
	private bool _started;
	private bool _rewardsShown;
	private bool _lootGranted;
	private bool _collecting;

	/// <summary>
	/// Shows the level of the custom record with its features or unlocks and its button text.
	/// </summary>
	public void Setup(ProtoCustomLevelUpDialog customDialog, GameProtoLevel protoLevel)
	{
		_customDialog = customDialog;
		_protoLevel = protoLevel;
		if (customDialog != null)
		{
			_level = customDialog.level;
		}
		if (_started)
		{
			Refresh();
		}
	}

	protected override void DialogAwake()
	{
		// Without Setup the dialog shows the level the player is at when it is built.
		_level = SVLevelManager.Instance.Level;
		_protoLevel = SVProtoDatabase.GetProtoLevelForLevel(_level) as GameProtoLevel;
	}

	protected override void DialogStart()
	{
		_started = true;
		Refresh();
		if (_collectButtonDelegate != null)
		{
			_collectButtonDelegate.Clicked += HandleCollectClicked;
		}
		if (PeepManager.Instance != null)
		{
			PeepManager.Instance.AlertPeepsOfLevelUp(true);
		}
	}

	protected override void DialogDestroyed()
	{
		if (_collectButtonDelegate != null)
		{
			_collectButtonDelegate.Clicked -= HandleCollectClicked;
		}
		// However the dialog goes away, the level's loot is not lost.
		GrantLoot();
		if (PeepManager.Instance != null)
		{
			PeepManager.Instance.AlertPeepsOfLevelUp(false);
		}
	}

	protected override void OnDialogFinishedClosing(bool isCancel)
	{
		if (_customDialog != null && !string.IsNullOrEmpty(_customDialog.cameraTarget))
		{
			PanToTarget(_customDialog.cameraTarget, _customDialog.autoTapAfterPan);
		}
	}

	private void Refresh()
	{
		if (_levelLabel != null)
		{
			_levelLabel.text = _level.ToString();
		}
		if (_buttonLabel != null && _customDialog != null && !string.IsNullOrEmpty(_customDialog.buttonLocText))
		{
			_buttonLabel.text = LocHelper.TDialog(_customDialog.buttonLocText);
		}
		ShowUnlocks();
		// The holder only adds cells, so the rewards are shown once.
		if (_rewardsHolder != null && _protoLevel != null && !_rewardsShown)
		{
			_rewardsShown = true;
			_rewardsHolder.ShowRewardItems(_protoLevel.rewardLoot);
		}
	}

	private void ShowUnlocks()
	{
		_newBuildingCells.Clear();
		if (_unlocksGrid == null || _unlockCellPrefab == null)
		{
			return;
		}
		// A second Setup replaces the cells of the first.
		for (int i = _unlocksGrid.transform.childCount - 1; i >= 0; i--)
		{
			NGUITools.Destroy(_unlocksGrid.transform.GetChild(i).gameObject);
		}

		if (_customDialog != null && _customDialog.type == CustomLevelUpDialogType.UnlockedFeatures)
		{
			string[] icons = _customDialog.featureIcons ?? new string[0];
			string[] texts = _customDialog.featureLocTexts ?? new string[0];
			for (int i = 0; i < icons.Length; i++)
			{
				string text = i < texts.Length && !string.IsNullOrEmpty(texts[i]) ? LocHelper.TDialog(texts[i]) : string.Empty;
				AddCell(icons[i], text, null);
			}
		}
		else
		{
			Dictionary<int, List<ProtoBuilding>> unlocked = PlayerManager.GetUnlockedItemsToShowOnLevelUp(_level);
			foreach (ProtoBuilding building in unlocked[0])
			{
				LevelUpCellData data = new LevelUpCellData();
				data.type = kCellTypeNewBuilding;
				data.label = LocHelper.TDialog(kNewBuildingLocKey);
				_newBuildingCells.Add(AddCell(building.id, building.GetItemName(), data));
			}
			foreach (ProtoBuilding building in unlocked[1])
			{
				LevelUpCellData data = new LevelUpCellData();
				data.type = kCellTypeCapIncrease;
				data.label = LocHelper.T2Dialog(kCapIncreaseLocKey, "count", PlayerManager.GetCapIncrease(building, _level));
				AddCell(building.id, building.GetItemName(), data);
			}
			foreach (ProtoProductionOrderOption option in PlayerManager.GetUnlockedCraftsToShowOnLevelUp(_level))
			{
				// A craft shows the item it makes.
				ProtoItemAmount[] rewards = option.investment != null ? option.investment.rewards : null;
				if (rewards == null || rewards.Length == 0 || SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(rewards[0].item) == null)
				{
					continue;
				}
				LevelUpCellData data = new LevelUpCellData();
				data.type = kCellTypeCraft;
				data.label = string.Empty;
				AddCell(rewards[0].item, LocHelper.GetItemNameFromFictionName(option.fictionName), data);
			}
		}
		_unlocksGrid.Reposition();
	}

	private LevelUpItemCell AddCell(string icon, string text, LevelUpCellData data)
	{
		GameObject cellObject = NGUITools.AddChild(_unlocksGrid.gameObject, _unlockCellPrefab);
		_unlocksGrid.AddChild(cellObject.transform);
		LevelUpItemCell cell = cellObject.GetComponent<LevelUpItemCell>();
		cell.Setup(icon, text, 1f, data);
		return cell;
	}

	private void HandleCollectClicked(object sender, System.EventArgs e)
	{
		if (_collecting)
		{
			return;
		}
		_collecting = true;
		GrantLoot();
		StartCoroutine(FlyNewBuildingsAndClose());
	}

	private IEnumerator FlyNewBuildingsAndClose()
	{
		// The cells fly from inside the dialog, so it closes only once they have arrived.
		if (_newBuildingCells.Count > 0 && SVUIManager.Instance.CurrentHud != null)
		{
			for (int i = 0; i < _newBuildingCells.Count; i++)
			{
				_newBuildingCells[i].FlyToMarket(i, kFlyToMarketSeconds);
			}
			yield return new WaitForSeconds(kFlyToMarketSeconds);
		}
		CloseDialog(false, false);
	}

	private void GrantLoot()
	{
		if (_lootGranted)
		{
			return;
		}
		_lootGranted = true;
		if (_protoLevel != null && _protoLevel.rewardLoot != null)
		{
			InventoryHelper.AddItems(_protoLevel.rewardLoot, kLootReason, HudResourceUpdateActionType.Instant);
		}
	}

	/// <summary>
	/// Pans the camera to the first building of that proto id in the city and, with autoTap, taps
	/// it once the camera is there. The dialog may be gone by then, so nothing of it is used.
	/// </summary>
	private static void PanToTarget(string protoId, bool autoTap)
	{
		GameObject target = null;
		foreach (GameObject entity in SVEntitiesManager.GetWorldEntitiesByProtoId(protoId))
		{
			target = entity;
			break;
		}
		SVRTSCameraController camera = SVBaseCameraController.GetActiveCamera<SVRTSCameraController>();
		if (target == null || camera == null)
		{
			return;
		}
		Vector3 position = target.transform.position;
		position.y = camera.focusTarget.y;
		System.Action onArrived = null;
		if (autoTap)
		{
			onArrived = delegate
			{
				if (target != null)
				{
					SVTouchDelegate touchDelegate = target.GetComponent<SVTouchDelegate>();
					if (touchDelegate != null)
					{
						touchDelegate.OnTouch(new SVTapEvent(new TapGesture()));
					}
				}
			};
		}
		camera.FocusAtLocation(position, 0f, UIPrefabHelper.CenterCameraAnimationSeconds, onArrived, false, true);
	}
}
