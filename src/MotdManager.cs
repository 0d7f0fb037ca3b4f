/*
 * Decides which message-of-the-day cards to show and when. MotdManager loads every ProtoMotd into
 * a case-insensitive dictionary. It builds an ordered active list from "id" or "id:priority"
 * entries stored under kAutopopMotds, keeping only cards that pass their requirements. It then
 * opens the first card that its view limit, its own cooldown, its expiration and the shared global
 * cooldown all allow. Per-card view counts and cooldown timestamps, plus the global next-allowed
 * time, round-trip through the user blob. When Oops data arrives, a coroutine holds back card
 * checks until the Oops dialog is handled; the other types check card requirements and handle a
 * card's buttons or sequence.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Wellezo.Core.Util;
using Wellezo.Dravalin;
using Wellezo.Gd;




#region MotdManager

/// <summary>
/// Scene-level manager published through Instance by the constructor and cleared in OnDestroy, so
/// static callers see null once it is destroyed.
/// </summary>
public sealed class MotdManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	private const string kLogGroup = "MotdManager";
	private const string kAutopopMotds = "MotdAutopopList";
	/// <summary>
	/// These defaults decide what is saved: card values equal to them are left out of the blob and
	/// are restored to them when absent.
	/// </summary>
	private const int defaultRuntimeAutopopViewedCount = 0;
	private const long defaultRuntimeNextAllowedAutopop = 0L;

	public static MotdManager Instance;
	public static bool SuppressMotd;
	/// <summary>
	/// When set, every loaded card id is appended after the configured list; cards already listed
	/// keep their configured priority because repeated ids are skipped.
	/// </summary>
	public static bool IgnoreZRuntimePriorityList;
	public static bool IgnoreMECOCatalog;
	public static bool DiagnoseRequirements;

	/// <summary>
	/// Stays null if loading throws in Start; PickCards and ProcessMotds then do nothing, and
	/// RestoreFromBlobData defers its data.
	/// </summary>
	private Dictionary<string, ProtoMotd> allCards;
	public long NextAllowedAutopop;
	private MotdHudIcon ContextualHud;
	/// <summary>
	/// Set only when a pass actually reaches PickCards, so ProcessMotds picks cards at most once
	/// per session however often entity loading or the Oops flow calls it.
	/// </summary>
	private bool _hasChecked;
	private bool hasShownOopsdialog;
	/// <summary>
	/// Blob data that arrived before Start loaded the cards; it is replayed and dropped in Start.
	/// </summary>
	private Dictionary<string, object> savedDict;

	/// <summary>
	/// Rebuilt on each PickCards call and kept sorted by descending runtimeCustomPriority.
	/// </summary>
	public readonly List<ProtoMotd> ActiveCards = new List<ProtoMotd>(0);
	private char[] kZrtInnerDelim = new char[] { ':' };

	private static string kFeatureTime = "motd";

	public MotdManager()
	{
		Instance = this;
	}

	/// <summary>
	/// Calls to this method are removed unless DIAG is defined, and its body is empty either way.
	/// </summary>
	[System.Diagnostics.Conditional("DIAG")]
	public void Diag(string format, params object[] args)
	{
	}

	/// <summary>
	/// True only when MotdSystemEnabled (default true) is on, GoalsManager exists and reports
	/// FTUEComplete.
	/// </summary>
	public bool IsUnlocked
	{
		get
		{
			if (!SVZRuntime.GetOrDefault("MotdSystemEnabled", true))
				return false;
			if (GoalsManager.Instance == null)
				return false;
			return GoalsManager.Instance.FTUEComplete();
		}
	}

	/// <summary>
	/// Unix seconds shifted by the "motd" feature offset; every cooldown and expiry comparison uses
	/// it, so an offset moves all timers together.
	/// </summary>
	public static long Now
	{
		get { return SVTime.CurrentUnixWithFeatureOffset(kFeatureTime); }
	}

	public static float SecondsUntil(long to)
	{
		return SVTime.SecondsUntilWithFeatureOffset(kFeatureTime, to);
	}

	public void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	public void Start()
	{
		try
		{
			// Ordinal ignore-case lookup lets "Foo" and "foo" in the priority list resolve to the
			// same card.
			allCards = new Dictionary<string, ProtoMotd>(SVProtoDatabase.GetDataByType<ProtoMotd>(true), StringComparer.OrdinalIgnoreCase);
		}
		catch (Exception ex)
		{
			SVDebugLog.SplunkLogSampled("MOTDManager::Start threw an Exception!", "Exception", ex);
			Debug.LogError("MOTDManager Start exception...possible proto corruption");
		}

		// Restoring needs allCards to exist, so data stashed by an earlier RestoreFromBlobData
		// call is applied here.
		if (savedDict != null)
		{
			RestoreFromBlobData(savedDict);
			savedDict = null;
		}

		// Each subscription is undone in OnDestroy so static events don't keep calling a destroyed
		// manager.
		SVEngineNotifications.UICloseDialog += OnDialogClosed;
		SVOopsManager.OnOopsDataReceived += HandleOnOopsDataReceived;
		SVEntityChunkManager.LoadAddedEntitiesComplete += OnAllEntitiesLoaded;
		SetupContextualHud();
	}

	public void OnDestroy()
	{
		SVEngineNotifications.UICloseDialog -= OnDialogClosed;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
		SVOopsManager.OnOopsDataReceived -= HandleOnOopsDataReceived;
		Instance = null;
	}

	/// <summary>
	/// Every active FlashSale card gets a manual cooldown; if any did, state is saved and cards are
	/// picked again, which may open a different card.
	/// </summary>
	private void HandlePurchaseSuccessful(string arg1, ProtoInAppPurchase arg2)
	{
		bool changed = false;
		foreach (ProtoMotd card in ActiveCards)
		{
			if (card.cardType == MotdCardType.FlashSale)
			{
				Instance.BeginManualCooldown(card);
				changed = true;
			}
		}

		if (changed)
		{
			SVGameManager.RequestSaveUserBlob();
			PickCards();
		}
	}

	private void OnDialogClosed(string dialogId)
	{
	}

	private void SetupContextualHud()
	{
		if (SVUIManager.Instance == null || SVUIManager.Instance.CurrentHud == null)
			return;

		// Inactive children are included; the first icon found becomes the single contextual HUD.
		MotdHudIcon[] icons = SVUIManager.Instance.CurrentHud.GetComponentsInChildren<MotdHudIcon>(true);
		if (icons != null && icons.Length > 0)
			ContextualHud = icons[0];
	}

	/// <summary>
	/// Cards without a hudIcon never reach the HUD; the icon is looked up lazily because the HUD
	/// may not exist yet at Start.
	/// </summary>
	public void CreateContextualHud(ProtoMotd motd)
	{
		if (motd == null)
			return;
		if (string.IsNullOrEmpty(motd.hudIcon))
			return;

		if (ContextualHud == null)
			SetupContextualHud();

		if (ContextualHud != null)
			ContextualHud.AddMotd(motd, false);
	}

	public void RemoveContextualHud(ProtoMotd motd)
	{
		if (motd == null)
			return;
		if (string.IsNullOrEmpty(motd.hudIcon))
			return;

		if (ContextualHud != null)
			ContextualHud.RemoveMotd(motd);
	}

	private void OnAllEntitiesLoaded()
	{
		ProcessMotds();
	}

	/// <summary>
	/// Each early return leaves _hasChecked false, so a later call, such as the one after the Oops
	/// coroutine, can still make the single pass.
	/// </summary>
	private void ProcessMotds()
	{
		if (_hasChecked)
			return;
		if (SVVisitModeManager.VisitMode)
			return;
		if (SuppressMotd)
			return;
		if (!IsUnlocked)
			return;
		if (SVSequenceManager.Instance.GetActiveSequenceNames().Count > 0)
			return;

		if (ContextualHud == null)
			SetupContextualHud();

		if (allCards != null)
		{
			_hasChecked = true;
			PickCards();
		}
	}

	public void PickCards()
	{
		if (allCards == null)
			return;

		// Entries are "id" or "id:priority"; a missing list is treated as empty.
		List<string> priorityList = SVZRuntime.GetList(kAutopopMotds);
		if (priorityList == null)
			priorityList = new List<string>();

		// Cleared first, so cards that no longer qualify drop out of this pass.
		ActiveCards.Clear();

		if (IgnoreZRuntimePriorityList)
			priorityList.AddRange(allCards.Keys.ToList());

		HashSet<string> added = new HashSet<string>();
		// Example: entries "B:5", "C", "B:9" give B priority 5 and C priority 0, and the second B
		// is skipped by the added set; after sorting, B comes before C.
		foreach (string entry in priorityList)
		{
			string[] parts = null;
			string cardId = entry;
			int priority = 0;

			if (cardId.IndexOf(":") > -1)
				parts = cardId.Split(kZrtInnerDelim);
			if (parts != null && parts.Length > 0)
				cardId = parts[0];

			if (added.Contains(cardId))
				continue;

			ProtoMotd card;
			if (!allCards.TryGetValue(cardId, out card))
				continue;
			if (!card.CheckRequirements())
				continue;

			// parts is only set when the entry contained ':', so Split yields at least two pieces;
			// a priority that fails to parse leaves 0.
			if (parts != null && parts.Length > 0)
				int.TryParse(parts[1], out priority);

			// Written onto the shared proto object, so the priority carries over until the next
			// pass overwrites it.
			card.runtimeCustomPriority = priority;
			added.Add(cardId);
			ActiveCards.Add(card);
		}

		// Descending by priority; List.Sort is not stable, so cards with equal priority may not
		// keep list order.
		ActiveCards.Sort((x, y) => y.runtimeCustomPriority.CompareTo(x.runtimeCustomPriority));

		// At most one card is opened per pass; cards with ignoreGlobalCooldown may open even while
		// the global cooldown runs.
		foreach (ProtoMotd card in ActiveCards)
		{
			if (!CheckMotd(card))
				continue;
			if (Now < NextAllowedAutopop && !card.ignoreGlobalCooldown)
				continue;

			ShowMotd(card, true);
			break;
		}
	}

	/// <summary>
	/// Cooldowns start only when the prefab has an SVDialog that isn't already open; the queued
	/// callback hands the card to MotdDialog once the dialog is created.
	/// </summary>
	private void ShowMotd(ProtoMotd motd, bool autopop = true)
	{
		if (motd == null)
			return;
		if (string.IsNullOrEmpty(motd.dialogPrefab))
			return;

		GameObject prefab = SVAssetManager.Load<GameObject>(motd.dialogPrefab);
		if (prefab == null)
		{
			Debug.LogError("failed to load prefab " + motd.dialogPrefab + " for " + motd.id);
			return;
		}

		SVDialog dialogPrefab = prefab.GetComponent<SVDialog>();
		if (dialogPrefab != null)
		{
			if (SVUIManager.Instance.IsDialogOpen(dialogPrefab.dialogIdentifier))
				return;

			SVUIManager.Instance.QueueDialog(dialogPrefab, dialog =>
			{
				MotdDialog motdDialog = dialog.GetComponent<MotdDialog>();
				if (motdDialog != null)
					motdDialog.SetData(motd);
			});

			// An autopop counts a view and starts both the global and per-card cooldowns, then
			// saves; a HUD open only sets the per-card cooldown and requests no save.
			if (autopop)
				BeginAutopopCooldowns(motd);
			else
				BeginManualCooldown(motd);
		}
	}

	public void ShowMotdFromHud(ProtoMotd motd)
	{
		ShowMotd(motd, false);
	}

	/// <summary>
	/// A max of 0 or less means unlimited views. Example: autopopMaxViews 3 with 3 views recorded
	/// returns false. The per-card timer is checked only when the card has a positive cooldown.
	/// </summary>
	private bool CheckMotd(ProtoMotd motd)
	{
		if (motd.autopopMaxViews > 0 && motd.runtimeAutopopViewedCount >= motd.autopopMaxViews)
			return false;
		if (motd.autopopCooldownSeconds > 0L && Now < motd.runtimeNextAllowedAutopop)
			return false;
		if (motd.AutopopExpirationTime < Now)
			return false;
		return true;
	}

	public void BeginAutopopCooldowns(ProtoMotd currentMotd)
	{
		// 86400 seconds (24 hours) before any card without ignoreGlobalCooldown may auto-open
		// again.
		long globalCooldown = 86400L;
		NextAllowedAutopop = Now + globalCooldown;

		if (currentMotd != null)
		{
			// With a zero card cooldown the next allowed time is simply now, so only the view
			// limit and global cooldown hold the card back.
			currentMotd.runtimeNextAllowedAutopop = Now + currentMotd.autopopCooldownSeconds;
			currentMotd.runtimeAutopopViewedCount++;
		}

		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>
	/// FlashSale cards use CooldownBetweenFlashSales, read as a float with the card's own cooldown
	/// as fallback and then truncated (3600.7 becomes 3600). A result of zero or less leaves the
	/// existing timestamp unchanged.
	/// </summary>
	public void BeginManualCooldown(ProtoMotd motd)
	{
		long cooldown = motd.autopopCooldownSeconds;
		if (motd.cardType == MotdCardType.FlashSale)
			cooldown = (long)SVZRuntime.GetOrDefault("CooldownBetweenFlashSales", (float)cooldown);

		if (cooldown > 0L)
			motd.runtimeNextAllowedAutopop = Now + cooldown;
	}

	/// <summary>
	/// Returns true to mean "poll again later" (config not arrived, sequence running, loading
	/// screen up or dialogs open) and false to end polling, whether the dialog was shown or ruled
	/// out.
	/// </summary>
	private bool ProcessOopsDialog()
	{
		if (hasShownOopsdialog)
		{
			SVOopsManager.LogDiag("Oops dialog already seen in this session. Aborting");
			return false;
		}

		if (SVOopsManager.Instance == null || !SVOopsManager.Instance.HasOopsConfigurationArrived())
			return true;

		int minLevel = SVZRuntime.GetOrDefault("OopsMinLevel", 5);
		int playerLevel = SVLevelManager.Instance == null ? 0 : SVLevelManager.Instance.Level;
		if (playerLevel < minLevel)
		{
			SVOopsManager.LogDiag("Player level ({0}) < Minimum oops level ({1}). Aborting", playerLevel, minLevel);
			return false;
		}

		if (SVSequenceManager.Instance.GetActiveSequenceNames().Count > 0)
			return true;

		if (!LoadingScreenController.LoadingScreenDestroyed || SVUIManager.Instance.AnyOpenDialogs())
			return true;

		SVOopsConfiguration config = SVOopsManager.Instance.GetOopsConfiguration(WellezoConvert.ToStringInvariant(SVGameManager.PlayerID), ZLocManager.Instance.Locale);
		if (config == null)
			return false;

		// Marked before opening, so a missing OopsDialog component still prevents another attempt
		// this session.
		hasShownOopsdialog = true;
		OopsDialog oopsDialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<OopsDialog>("OopsDialog");
		if (oopsDialog != null)
			oopsDialog.Setup(config);

		return false;
	}

	/// <summary>
	/// StopAllCoroutines ends any earlier ShowOopsDialog, and also any other coroutine running on
	/// this component, before a new one starts.
	/// </summary>
	private void HandleOnOopsDataReceived()
	{
		if (SVOopsManager.Instance == null || !SVOopsManager.Instance.HasOopsConfigurationArrived())
			return;

		StopAllCoroutines();
		StartCoroutine(ShowOopsDialog());
	}

	/// <summary>
	/// Holds SuppressMotd while polling once per second, then clears it and runs the one-time
	/// ProcessMotds pass.
	/// </summary>
	private IEnumerator ShowOopsDialog()
	{
		SuppressMotd = true;
		while (ProcessOopsDialog())
		{
			yield return new WaitForSeconds(1f);
		}
		SuppressMotd = false;
		ProcessMotds();
		yield return null;
	}

	/// <summary>
	/// Resets the view count of each card whose id no longer matches the part before ':' of any
	/// entry in the configured list, ignoring case; nothing happens when the list is missing.
	/// </summary>
	public void ClearAutopopViewedCount()
	{
		List<string> autopopList = SVZRuntime.GetList(kAutopopMotds);
		if (autopopList == null)
			return;

		foreach (ProtoMotd card in allCards.Values)
		{
			if (card.runtimeAutopopViewedCount > 0 && !autopopList.Any(entry => string.Equals(entry.Split(kZrtInnerDelim)[0], card.id, StringComparison.OrdinalIgnoreCase)))
			{
				card.runtimeAutopopViewedCount = defaultRuntimeAutopopViewedCount;
				SVGameManager.RequestSaveUserBlob();
			}
		}
	}

	/// <summary>
	/// Only cards with non-default values are written, under keys RV and NAA; the global NAA is
	/// written every time.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary data = new BlobSaveDictionary();
		BlobSaveDictionary cards = new BlobSaveDictionary();
		data.Add("cards", cards);

		if (allCards != null)
		{
			foreach (KeyValuePair<string, ProtoMotd> pair in allCards)
			{
				string cardId = pair.Key;
				ProtoMotd card = pair.Value;
				if (card.runtimeAutopopViewedCount != defaultRuntimeAutopopViewedCount || card.runtimeNextAllowedAutopop != defaultRuntimeNextAllowedAutopop)
				{
					BlobSaveDictionary cardData = new BlobSaveDictionary();
					cards.Add(cardId, cardData);
					if (card.runtimeAutopopViewedCount != defaultRuntimeAutopopViewedCount)
						cardData.Add("RV", card.runtimeAutopopViewedCount);
					if (card.runtimeNextAllowedAutopop != defaultRuntimeNextAllowedAutopop)
						cardData.Add("NAA", card.runtimeNextAllowedAutopop);
				}
			}
		}

		data.Add("NAA", NextAllowedAutopop);
		return data;
	}

	/// <summary>
	/// Everything is reset to defaults first, so cards missing from the blob lose stale values; ids
	/// with no loaded card are ignored, and a missing global NAA keeps the current value.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> dict)
	{
		if (allCards == null)
		{
			savedDict = dict;
			return;
		}

		foreach (ProtoMotd card in allCards.Values)
		{
			card.runtimeAutopopViewedCount = defaultRuntimeAutopopViewedCount;
			card.runtimeNextAllowedAutopop = defaultRuntimeNextAllowedAutopop;
		}

		Dictionary<string, object> cards = WellezoUtil.GetDictionary(dict, "cards");
		if (cards != null)
		{
			foreach (KeyValuePair<string, object> pair in cards)
			{
				string cardId = pair.Key;
				Dictionary<string, object> cardData = pair.Value as Dictionary<string, object>;
				ProtoMotd card;
				if (allCards.TryGetValue(cardId, out card))
				{
					card.runtimeAutopopViewedCount = WellezoUtil.GetOrDefaultInt32(cardData, "RV", defaultRuntimeAutopopViewedCount);
					card.runtimeNextAllowedAutopop = WellezoUtil.GetOrDefaultInt64(cardData, "NAA", defaultRuntimeNextAllowedAutopop);
				}
			}
		}

		NextAllowedAutopop = WellezoUtil.GetOrDefaultInt64(dict, "NAA", NextAllowedAutopop);
	}

	/// <summary>
	/// Clears every per-card timer and count plus the global cooldown, then picks cards immediately
	/// and saves.
	/// </summary>
	public void Debug_ResetEverything()
	{
		if (allCards == null)
		{
			SVDebugLog.LogError(kLogGroup, "MotdManager has not loaded card info yet; expiration timers can't be reset yet.");
			return;
		}

		foreach (ProtoMotd card in allCards.Values)
		{
			card.runtimeAutopopViewedCount = defaultRuntimeAutopopViewedCount;
			card.runtimeNextAllowedAutopop = defaultRuntimeNextAllowedAutopop;
		}

		NextAllowedAutopop = 0L;
		PickCards();
		SVGameManager.RequestSaveUserBlob();
	}

	public void Debug_PrintEconomyItemCodes()
	{
	}

	public void Debug_ForceShowMotd(ProtoMotd card)
	{
		if (card != null)
			ShowMotd(card, true);
	}

	public void Debug_ResetPatchNotes()
	{
		FlagsHelper.ResetFlag("PatchNotes.Hash");
	}
}

#endregion

#region ProtoMotdExtensions

public static class ProtoMotdExtensions
{
	private const string kLogGroup = "MotdManager";

	/// <summary>
	/// Compiled away unless DIAG is defined; with arguments, format is expanded before being stored
	/// on the card.
	/// </summary>
	[System.Diagnostics.Conditional("DIAG")]
	public static void SetDiag(this ProtoMotd card, string format, params object[] args)
	{
		if (args.Length > 0)
			format = string.Format(format, args);
		card.diagnosticMessage = format;
	}

	/// <summary>
	/// Custom requirements come first; StarterPack and FlashSale cards also go through the in-app
	/// purchase check, which in this code reduces to CheckRequirements_Meco returning true.
	/// </summary>
	public static bool CheckRequirements(this ProtoMotd card)
	{
		if (!card.CheckCustomRequirements())
			return false;

		switch (card.cardType)
		{
			case MotdCardType.StarterPack:
			case MotdCardType.FlashSale:
				if (!CheckRequirements_InAppPurchase(card))
					return false;
				break;
		}

		return true;
	}

	public static bool CheckCustomRequirements(this ProtoMotd card)
	{
		// true is passed as the fallback, so the fallback value lets the card through.
		if (!ProtoExpressionExtensions.EvaluateOrDefault(card.customRequirements, true))
			return false;
		return true;
	}

	private static bool CheckRequirements_Meco(ProtoMotd card)
	{
		return true;
	}

	private static bool CheckRequirements_InAppPurchase(ProtoMotd card)
	{
		if (!CheckRequirements_Meco(card))
			return false;
		return true;
	}
}

#endregion

#region MotdSequenceHelper
[RequireComponent(typeof(SVSequence))]
public class MotdSequenceHelper : MonoBehaviour
{
	/// <summary>
	/// The first motdData entry becomes the new name for every ObjectNameFinder below this object,
	/// inactive ones included; a null card or empty data changes nothing.
	/// </summary>
	public void AdjustSequenceForMotd(ProtoMotd motd)
	{
		if (motd == null) return;

		if (motd.motdData == null || motd.motdData.Length == 0) {
			return;
		}

		string name = motd.motdData[0];

		ObjectNameFinder[] namers = GetComponentsInChildren<ObjectNameFinder>(true);
		foreach(ObjectNameFinder namer in namers)
		{
			namer.ChangeName(name);
		}
	}
}

#endregion

#region RateGameContent
public class RateGameContent : MotdContent
{
	[SerializeField]
	protected SVButtonCallDelegate RateGameButton;
	[SerializeField]
	protected SVButtonCallDelegate RemindMeLaterButton;
	[SerializeField]
	protected SVButtonCallDelegate NeverAskAgainButton;
	[SerializeField]
	protected SVButtonCallDelegate PlusOneButton;

	/// <summary>
	/// Handlers are only wired in play mode; PlusOneButton is shown and wired only when the
	/// manufacturer is not WellezoConstants.Amazon.
	/// </summary>
	private void Start()
	{
		if (!Application.isPlaying)
			return;

		if (RateGameButton != null)
			RateGameButton.Clicked += OnRateGameClicked;
		if (RemindMeLaterButton != null)
			RemindMeLaterButton.Clicked += OnRemindMeLaterClicked;
		if (NeverAskAgainButton != null)
			NeverAskAgainButton.Clicked += OnNeverAskAgainButtonClicked;
		if (PlusOneButton != null && SVPlugin.GetManufacturer() != WellezoConstants.Amazon)
		{
			PlusOneButton.gameObject.SetActive(true);
			PlusOneButton.Clicked += PlusOneButton_Clicked;
		}
	}

	private void PlusOneButton_Clicked(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// With no connectivity a toaster is shown and nothing is recorded. Otherwise the URL key is
	/// "RateUsURL" plus "Android" or the Amazon constant, and the rated-version flag is set even
	/// when no URL is configured.
	/// </summary>
	private void OnRateGameClicked(object sender, EventArgs e)
	{
		if (!SocialManager.FastConnectivityCheck())
		{
			UIPrefabHelper.ShowMDSToaster(5f);
			return;
		}

		string store = "Android";
		string manufacturer = SVPlugin.GetManufacturer();
		if (manufacturer == WellezoConstants.Amazon)
			store = WellezoConstants.Amazon;

		string urlKey = "RateUsURL" + store;
		string url = SVZRuntime.GetOrDefault(urlKey, (string)null);
		if (!string.IsNullOrEmpty(url))
			Application.OpenURL(url);

		FlagsHelper.SetFlag("MotdRateThisGameRatedVersion", (int)WellezoConstants.AppVersionRequiredByForcedUpdate);
		HandleConfirm();
	}

	private void OnRemindMeLaterClicked(object sender, EventArgs e)
	{
		HandleCancel();
	}

	/// <summary>
	/// Expression function that returns false once either the never-ask flag or the rated-version
	/// flag is nonzero.
	/// </summary>
	public static ProtoExpression.Variant canShowRateGameMotd(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (FlagsHelper.GetFlag("MotdRateThisGameNeverAskAgain") != 0)
			return (ProtoExpression.Variant)false;
		if (FlagsHelper.GetFlag("MotdRateThisGameRatedVersion") != 0)
			return (ProtoExpression.Variant)false;
		return (ProtoExpression.Variant)true;
	}

	/// <summary>
	/// Closes the dialog before setting the flag that makes canShowRateGameMotd return false from
	/// then on.
	/// </summary>
	private void OnNeverAskAgainButtonClicked(object sender, EventArgs e)
	{
		CloseDialog();
		FlagsHelper.SetFlag("MotdRateThisGameNeverAskAgain", 1);
	}
}
#endregion
