/*
 * Fills a prerequisite panel with one line of text naming what still blocks an upgrade, an
 * expansion or a gateway. Each entry point checks its own conditions in a fixed order and turns
 * only the first failing one into localized text. InitWithInfoText shows that text and hides the
 * currently-have container. When everything is met, no text is written and the panel's visibility
 * is left unchanged; the expansion and gateway methods report this case by returning true.
 */
using Wellezo.CoreModel;
using UnityEngine;

public class CoreDialogPrereqView : CoreDialogView
{
	private const string PRE_REQ_TITLE_KEY = "CoreDialog_PreReqTitle";
	private const string PRE_REQ_DEFAULT_KEY = "CostPreReq_Default";

	private const string PRE_REQ_BUILDING_SIMPLE_SINGLE_KEY = "CostPreReq_SimpleBuildingPreReq_Single";
	private const string PRE_REQ_BUILDING_SIMPLE_PLURAL_KEY = "CostPreReq_SimpleBuildingPreReq_Plural";

	private const string PRE_REQ_BUILDING_SINGLE_KEY = "CostPreReq_BuildingPreReq_Single";
	private const string PRE_REQ_BUILDING_PLURAL_KEY = "CostPreReq_BuildingPreReq_Plural";

	private const string PRE_REQ_POP_KEY = "CostPreReq_PopulationReq";
	private const string PRE_REQ_LEVEL_KEY = "CostPreReq_LevelReq";
	private const string PRE_REQ_AMOUNT_KEY = "CostPreReq_Amount";

	private const string EXPANSION_NOADJACENT_KEY = "ExpansionUnlock_NotAdjacent";
	private const string EXPANSION_POPULATION_KEY = "ExpansionUnlock_Population";
	private const string EXPANSION_GATEWAY_KEY = "ExpansionUnlock_Gateway";

	[SerializeField]
	protected UIGrid _containerGrid;

	[SerializeField]
	protected UILabel _infolabel;

	[SerializeField]
	protected GameObject _currentlyHaveContainer;

	public void InitWithUpgradeData(IProtoUpgradeable upgradeableData)
	{
		// A missing next-level proto marks the top level, which gets the max-level text instead of
		// prerequisites.
		IProtoBuildable nextLevelData = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(upgradeableData.nextLevelId);
		if (nextLevelData != null)
		{
			InitWithPreReq(nextLevelData.investmentData.unlockPreReq);
		}
		else
		{
			InitWithInfoText("Max Level Reached!");
		}
	}

	public void InitWithPreReq(ProtoMultiPreReqInfo preReqs)
	{
		// A null prerequisite set counts as met, so nothing is shown for it.
		bool hasAllPrereqs = preReqs == null || preReqs.Met();
		if (!hasAllPrereqs)
		{
			InitWithPreReqNotMet(preReqs);
		}
	}

	private void InitWithPreReqNotMet(ProtoMultiPreReqInfo preReqs)
	{
		// Only one requirement is described: the first unmet one, or the last one when none is
		// unmet.
		ProtoPreReqInfo preReq = preReqs.GetFirstUnmetOrLastPreReq();
		InitWithPreReqNotMet(preReq);
	}

	private void InitWithPreReqNotMet(ProtoPreReqInfo info)
	{
		string infoText = null;

		if (info.Kind == PreReqKind.Building)
		{
			ProtoData data = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(info.Id);

			// Upgradeable protos include the level of the required proto in the text; the plural
			// form uses the item name token, while the single form uses the resolved name.
			if (data is IProtoUpgradeable)
			{
				IProtoUpgradeable upgradeable = data as IProtoUpgradeable;
				if (info.count > 1)
				{
					infoText = LocHelper.T2Dialog(PRE_REQ_BUILDING_PLURAL_KEY, "count", info.count, "buildingLevel", upgradeable.level, "preReq", data.GetItemNameToken());
				}
				else
				{
					infoText = LocHelper.T2Dialog(PRE_REQ_BUILDING_SINGLE_KEY, "buildingLevel", upgradeable.level, "preReqName", data.GetItemName());
				}
			}
			else
			{
				if (info.count > 1)
				{
					infoText = LocHelper.T2Dialog(PRE_REQ_BUILDING_SIMPLE_PLURAL_KEY, "count", info.count, "preReq", data.GetItemNameToken());
				}
				else
				{
					infoText = LocHelper.T2Dialog(PRE_REQ_BUILDING_SIMPLE_SINGLE_KEY, "preReq", data.GetItemNameToken());
				}
			}
		}
		else if (info.Kind == PreReqKind.Population)
		{
			infoText = LocHelper.T2Dialog(PRE_REQ_POP_KEY, "populationNumber", info.Count);
		}
		else if (info.Kind == PreReqKind.Level)
		{
			infoText = LocHelper.T2Dialog(PRE_REQ_LEVEL_KEY, "levelNumber", info.Count);
		}
		else
		{
			// Kinds other than building, population and level fall back to a generic text with no
			// values.
			infoText = LocHelper.T2Dialog(PRE_REQ_DEFAULT_KEY);
		}

		InitWithInfoText(infoText);
	}

	public bool InitWithExpansion(ExpansionEntity entity)
	{
		ProtoMultiPreReqInfo preReq = entity.NextInvestment.unlockPreReq;
		bool hasZonePreReqs = entity.ZonePrereqsMet;
		bool hasAdjacentExpansion = entity.HasAdjacentExpansion;

		// The checks run in the order zone gateway, adjacent expansion, then the investment
		// prerequisites, so a missing gateway building is reported even when the other two also
		// fail.
		bool prereqsAreMet = hasZonePreReqs && hasAdjacentExpansion && preReq.Met();

		if (!prereqsAreMet)
		{
			if (!hasZonePreReqs)
			{
				ProtoData buildingProto = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(entity.data.zonePreReq.id);
				InitWithInfoText(LocHelper.T2Dialog(EXPANSION_GATEWAY_KEY, "buildingName", buildingProto.GetItemNameToken()));
			}
			else if (!hasAdjacentExpansion)
			{
				InitWithInfoText(LocHelper.TDialog(EXPANSION_NOADJACENT_KEY));
			}
			else if (preReq.Kind == PreReqKind.Population)	// NOTE: At the moment, this is the only one of our pre-reqs that gets localized specially
			{
				InitWithInfoText(LocHelper.T2Dialog(EXPANSION_POPULATION_KEY, "populationNumber", preReq.Count));
			}
			else
			{
				// Passing the multi-prerequisite set goes through the overload above, which
				// describes its first unmet entry.
				InitWithPreReqNotMet(preReq);
			}
		}
		return prereqsAreMet;
	}

	public bool InitWithGateway(GatewayBuilding gateway, ProtoMultiPreReqInfo unlockPrereq)
	{
		ProtoMultiPreReqInfo preReq = unlockPrereq;
		// Adjacency is tested from the gateway's world position and is checked before the unlock
		// prerequisites.
		bool hasAdjacentExpansion = LandExpansionManager.Instance.HasAdjacentUnlockedExpansion(gateway.transform.position);
		bool prereqsAreMet = hasAdjacentExpansion && preReq.Met();
		if (!prereqsAreMet)
		{
			if (!hasAdjacentExpansion)
			{
				InitWithInfoText(LocHelper.TDialog(EXPANSION_NOADJACENT_KEY));
			}
			else if (preReq.Kind == PreReqKind.Level)
			{
				InitWithInfoText(LocHelper.T2Dialog("GatewayUnlock_Level", "levelNumber", preReq.Count));
			}
			else
			{
				InitWithPreReqNotMet(preReq);
			}
		}
		return prereqsAreMet;
	}

	public void InitWithInfoText(string infoText)
	{
		SetViewVisible(true);
		_infolabel.text = infoText;

		if (_currentlyHaveContainer != null)
		{
			_currentlyHaveContainer.SetActive(false);
		}

		if (_containerGrid != null)
		{
			// The grid is repositioned because the new label text and the hidden container can
			// change the layout of its children.
			_containerGrid.Reposition();
		}
	}
}
