/*
 * Tracks builders as items in the "Builders" capped inventory: the item count is the number of
 * free builders and the cap is the total. BuilderConsumerBuilding calls StartUsingBuilder and
 * FinishedUsingBuilder, which move a consumer in and out of the active list while taking or
 * returning one Builder item. OnCapUpdated keeps the free count equal to the cap minus the active
 * consumers whenever the cap changes. Buying more builders goes through InventoryUpgradeManager
 * and raises the static BuilderAdded event. Start, finish and cap reconciliation do nothing in
 * visit mode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BuilderManager : MonoBehaviour
{
	public delegate void BuilderAddedHandler(int newCap, int hcSpent);

	public const string BUILDERS_INVENTORY_NAME = "Builders";

	public const string BUILDER_ITEM_NAME = "Builder";

	public const string NO_UPGRADE_KEY = "BuyBuilder_NoUpgrade";

	private static BuilderAddedHandler m_BuilderAddedHandler;

	/// <summary>
	/// Each consumer in this list holds exactly one builder, and duplicates are refused in
	/// StartUsingBuilder.
	/// </summary>
	private List<BuilderConsumerBuilding> _activeBuilderConsumers = new List<BuilderConsumerBuilding>();

	/// <summary>
	/// Consumers rushed by RushInUseBuilder wait here until a later FinishedUsingBuilder or
	/// StartUsingBuilder call for them removes the entry.
	/// </summary>
	private List<BuilderConsumerBuilding> _finishingBuilderConsumers = new List<BuilderConsumerBuilding>();

	public static BuilderManager Instance
	{
		get
		{
			return SVSingleton<BuilderManager>.Get();
		}
	}

	public int MaxBuilders
	{
		get
		{
			return InventoryHelper.Builders.GetTotalCap();
		}
	}

	public int BuildersAvailable
	{
		get
		{
			return InventoryHelper.Builders.GetTotalItemCount();
		}
	}

	/// <summary>
	/// True when the buildable needs no builder (null data or usesBuilder false) or when at least
	/// one free Builder item remains.
	/// </summary>
	public bool IsBuilderAvailable(IProtoBuildable buildableData)
	{
		return buildableData == null || !buildableData.usesBuilder || BuildersAvailable > 0;
	}

	/// <summary>
	/// When no builder is free, this is the earliest FinishTime among the active consumers.
	/// Otherwise it is the current time, meaning a builder is available now.
	/// </summary>
	public long NextBuilderAvailableTime
	{
		get
		{
			BuilderConsumerBuilding nextBuilderConsumerAvailable = NextBuilderConsumerAvailable;
			long result = 0L;
			if (nextBuilderConsumerAvailable != null)
			{
				result = nextBuilderConsumerAvailable.FinishTime;
			}
			else
			{
				result = SVTime.CurrentTime;
			}
			return result;
		}
	}

	private BuilderConsumerBuilding NextBuilderConsumerAvailable
	{
		get
		{
			// Non-null only when no builder is free. Assumes at least one active consumer then.
			return BuildersAvailable == 0 ? EarliestFinishingBuilderConsumer : null;
		}
	}

	private BuilderConsumerBuilding EarliestFinishingBuilderConsumer
	{
		get
		{
			// Index 0 is read unconditionally, so there must be at least one active consumer.
			BuilderConsumerBuilding result = _activeBuilderConsumers[0];
			// Linear scan that keeps the earlier list entry on ties. FinishTime is recomputed from
			// SVTime on every access.
			for (int i = 1; i < _activeBuilderConsumers.Count; i++)
			{
				if (_activeBuilderConsumers[i].FinishTime < result.FinishTime)
				{
					result = _activeBuilderConsumers[i];
				}
			}
			return result;
		}
	}

	public static event BuilderAddedHandler BuilderAdded
	{
		// Synchronized makes add and remove lock on the type, so concurrent subscriptions cannot
		// overwrite each other's combined delegate.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			m_BuilderAddedHandler = (BuilderAddedHandler)Delegate.Combine(m_BuilderAddedHandler, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			m_BuilderAddedHandler = (BuilderAddedHandler)Delegate.Remove(m_BuilderAddedHandler, value);
		}
	}

	public bool CanPurchaseBuilder
	{
		get
		{
			return GetNextBuilderUpgrade() != null;
		}
	}

	public ProtoInventoryUpgrade GetNextBuilderUpgrade()
	{
		return InventoryUpgradeManager.Instance.GetNextUpgradeForInventory("Builders");
	}

	public static void RaiseBuilderAdded(int newCap, int hcSpent)
	{
		if (m_BuilderAddedHandler != null)
		{
			m_BuilderAddedHandler(newCap, hcSpent);
		}
	}

	private void Awake()
	{
		// Passes the full cap as the Builder amount when the Builders inventory exists, before any
		// consumer has registered.
		if (InventoryHelper.Builders != null)
		{
			InventoryHelper.Builders.Add("Builder", MaxBuilders, "BuildersCapUpdated", false);
		}
		// The cap event is static, so it is removed in OnDestroy to stop callbacks reaching a
		// destroyed manager.
		CappedInventory.ItemCapUpdated += OnCapUpdated;
	}

	private void OnDestroy()
	{
		CappedInventory.ItemCapUpdated -= OnCapUpdated;
	}

	private void OnCapUpdated(string itemName, int delta)
	{
		if (itemName != "Builders" || SVVisitModeManager.VisitMode)
		{
			return;
		}
		// The target free count is the cap minus the builders in use, clamped at 0. For example,
		// cap 3 with 1 active and 0 free gives a target of 2, so 2 items are added. Cap 1 with 2
		// active gives a target of 0, so any free items are removed.
		int buildersAvailable = BuildersAvailable;
		int num = MaxBuilders - _activeBuilderConsumers.Count;
		if (num < 0)
		{
			num = 0;
		}
		if (num != buildersAvailable)
		{
			if (buildersAvailable < num)
			{
				InventoryHelper.AddItem("Builder", num - buildersAvailable, "BuildersCapUpdated", HudResourceUpdateActionType.Instant, string.Empty, null);
			}
			else
			{
				InventoryHelper.RemoveItem("Builder", buildersAvailable - num, "BuildersCapUpdated", HudResourceUpdateActionType.Instant, string.Empty, null);
			}
		}
	}

	public void RushInUseBuilder()
	{
		if (_activeBuilderConsumers.Count > 0)
		{
			// Rushes the active consumer that finishes first, whether or not a builder is free.
			BuilderConsumerBuilding nextBuilderConsumerAvailable = EarliestFinishingBuilderConsumer;
			// The builder is returned here rather than waiting for the consumer's own finish
			// event. The entry added to _finishingBuilderConsumers is cleared by a later
			// FinishedUsingBuilder or StartUsingBuilder call for that consumer.
			nextBuilderConsumerAvailable.builderConsumer.Rush();
			FinishedUsingBuilder(nextBuilderConsumerAvailable);
			_finishingBuilderConsumers.Add(nextBuilderConsumerAvailable);
		}
	}

	public void AttemptBuyMoreBuilders(OORSuccessHandler successCallback, OORCancelHandler cancelCallback)
	{
		// Wraps the caller's callbacks so that a purchase raises BuilderAdded with the new cap and
		// records stats. The cancel wrapper is passed to AttemptBuyMoreStorage twice.
		OORSuccessHandler successHandler = delegate(int hcSpent, List<ProtoItemAmount> missingItems)
		{
			if (successCallback != null)
			{
				successCallback(hcSpent, missingItems);
			}
			RaiseBuilderAdded(MaxBuilders, hcSpent);
			StatManager.Instance.TrackCount("dialog", "click", "buy_builder", "confirm", hcSpent);
		};
		OORCancelHandler cancelHandler = delegate
		{
			if (cancelCallback != null)
			{
				cancelCallback();
			}
			StatManager.Instance.TrackCount("dialog", "click", "buy_builder", "close", 1);
		};
		InventoryUpgradeManager.Instance.AttemptBuyMoreStorage("Builders", "BuyBuilder_NoUpgrade", null, null, HardCurrencyHelper.BuyABuilderLocalizer, successHandler, cancelHandler, cancelHandler, "buy_builder");
	}

	public void StartUsingBuilder(BuilderConsumerBuilding startConsumer)
	{
		if (!SVVisitModeManager.VisitMode)
		{
			// A duplicate registration is logged and ignored, and so is a start when the buildable
			// needs a builder but none is free.
			if (IsBuilderAvailable(startConsumer.builderConsumer.BuildableData))
			{
				if (!_activeBuilderConsumers.Contains(startConsumer))
				{
					_activeBuilderConsumers.Add(startConsumer);
					// One Builder item is taken for each newly registered consumer.
					InventoryHelper.RemoveItem("Builder", 1, "StartBuilding", HudResourceUpdateActionType.Instant, string.Empty, null);
					if (_finishingBuilderConsumers.Contains(startConsumer))
					{
						_finishingBuilderConsumers.Remove(startConsumer);
						Debug.LogError("Consumer ' " + startConsumer.gameObject.name + " ' was started using a builder without properly releasing its previous builder!");
					}
					// Pick displays are refreshed when the last free builder is taken.
					if (BuildersAvailable == 0)
					{
						PickDisplayManager.Instance.UpdatePickDisplays();
					}
				}
				else
				{
					Debug.LogError("Consumer ' " + startConsumer.gameObject.name + " ' is trying to start using a builder while it is already registered as using one!");
				}
			}
			else
			{
				Debug.LogError("Consumer ' " + startConsumer.gameObject.name + " ' is trying to start using a builder but no builders are available! Check if a builder is available using IsBuilderAvailable before using the builder!");
			}
		}
	}

	public void FinishedUsingBuilder(BuilderConsumerBuilding finishedConsumer)
	{
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}
		if (_activeBuilderConsumers.Contains(finishedConsumer))
		{
			_activeBuilderConsumers.Remove(finishedConsumer);
			_finishingBuilderConsumers.Remove(finishedConsumer);
			// An item is returned only while the free count is below MaxBuilders, so after a cap
			// reduction the freed builder can simply vanish.
			if (BuildersAvailable < MaxBuilders)
			{
				InventoryHelper.AddItem("Builder", 1, "FinishBuilder", HudResourceUpdateActionType.Instant, string.Empty, null);
				PickDisplayManager.Instance.UpdatePickDisplays();
			}
		}
		else
		{
			// An unknown or already released consumer only loses any leftover finishing entry, so
			// a repeated finish never returns a second builder.
			_finishingBuilderConsumers.Remove(finishedConsumer);
		}
	}
}
