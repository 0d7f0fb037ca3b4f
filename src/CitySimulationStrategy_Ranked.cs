/*
 * Chooses the next action by rank. ScoreActions gives each candidate a table rank by action type
 * plus a tie-breaker, and SelectAction sorts the candidates and walks them from the top. Two
 * flags, kept by handlers on the manager's events, steer that walk, so Init must run before they
 * can change and Destroy detaches the handlers. An unaffordable top build or upgrade makes
 * SelectAction return null, so the strategy waits for it rather than take a lower choice.
 */
using System;
using System.Collections.Generic;

public class CitySimulationStrategy_Ranked : CitySimulationStrategy {
    /// <summary>
    /// Set when an action fails for lack of buildable space and cleared once an expansion is
    /// performed. While it is set, decorations are skipped and expansion keeps its table rank.
    /// </summary>
    private bool _needToExpand;
    /// <summary>
    /// Set when a decoration gave no area bonus, and cleared when SelectAction reaches an
    /// affordable build or upgrade.
    /// </summary>
    private bool _lastDecoFailedToGiveAOE;

    public CitySimulationStrategy_Ranked() {
        StrategyType = StrategyTypes.Ranked;
    }

    public override void Init() {
        CitySimulationManager.OnSimulationActionFailed += OnActionFailed;
        CitySimulationManager.OnSimulationActionPerformed += OnActionPerformed;
    }

    public override void Destroy() {
        CitySimulationManager.OnSimulationActionFailed -= OnActionFailed;
        CitySimulationManager.OnSimulationActionPerformed -= OnActionPerformed;
    }

    public override CitySimulationAction SelectAction(List<CitySimulationAction> actionList) {
        if (actionList.Count == 0) return null;

        ScoreActions(actionList);

        // Sorting and then reversing makes the walk start from the end of the actions' own
        // ordering.
        actionList.Sort();
        actionList.Reverse();

        foreach (CitySimulationAction action in actionList) {
            switch (action.actionType) {
                case ActionType.BuyHouse:
                case ActionType.BuyBusiness:
                case ActionType.BuyExpansion:
                case ActionType.BuyProduction:
                case ActionType.BuyStorage:
                case ActionType.BuyAttraction:
                case ActionType.BuyCivic:
                case ActionType.UpgradeBuilding:
                case ActionType.UpgradeSpecialistStorage:
                    // An unaffordable entry blocked only by the bank cap or a heart cost is
                    // skipped. Otherwise selection stops and returns null, recording the entry as
                    // the next goal.
                    if (!action.canAfford) {
                        if (action.overBankCap || action.costsHearts)
                            continue;

                        _nextActionDescription = action.ToString();
                        return null;
                    }
                    _nextActionDescription = "Unknown";
                    _lastDecoFailedToGiveAOE = false;
                    break;

                case ActionType.BuyDecoration:
                    if (!action.canAfford || _needToExpand || _lastDecoFailedToGiveAOE)
                        continue;
                    break;

                case ActionType.StartCityProject:
                    CitySimulationActionStartCityProject projectAction = action as CitySimulationActionStartCityProject;
                    // A project is taken when it is affordable or when it should be dismissed.
                    if (!projectAction.canAfford && !projectAction.shouldDismiss)
                        continue;
                    break;
            }
            // Types not listed above are taken with no affordability check.
            _prevActionDescription = action.ToString();
            return action;
        }
        return null;
    }

    private void ScoreActions(List<CitySimulationAction> actionList) {
        int[] sortOrder = {
            0, 23, 16, 22, 21, 3, 8, 9, 12, 10, 13, 11, 5, 7, 6, 0, 1, 15, 19, 18, 24, 17, 14, 4, 20, 20, 20, 20, 25
        };

        // Range returns 0 to 99, so a value of 30 swaps the house and decoration ranks on about 30
        // percent of calls. The table is rebuilt on each call.
        if (CitySimulationManager.Instance.decoBeforeHousePct > UnityEngine.Random.Range(0, 100)) {
            int cache = sortOrder[(int)ActionType.BuyDecoration];
            sortOrder[(int)ActionType.BuyDecoration] = sortOrder[(int)ActionType.BuyHouse];
            sortOrder[(int)ActionType.BuyHouse] = cache;
        }

        foreach (CitySimulationAction action in actionList) {
            action.sortValue = sortOrder[(int)action.actionType];
            action.sortTieBreaker = 0;

            switch (action.actionType) {
                case ActionType.SupplyBusiness:
                    CitySimulationActionSupply actionSupply = action as CitySimulationActionSupply;
                    action.sortTieBreaker = actionSupply.freeFranchiseFunded ? 100 : 0;
                    break;
                case ActionType.BuyHouse:
                case ActionType.BuyDecoration:
                case ActionType.BuyBusiness:
                case ActionType.BuyProduction:
                case ActionType.BuyStorage:
                case ActionType.BuyAttraction:
                case ActionType.BuyCivic:
                    var buildAction = action as CitySimulationActionBuild;
                    if (buildAction.MarketInfo.marketInvestment != null && buildAction.MarketInfo.marketInvestment.costs != null) {
                        foreach (var cost in buildAction.MarketInfo.marketInvestment.costs) {
                            // The tie-breaker is the sum of the market investment cost amounts.
                            action.sortTieBreaker += cost.amount;
                        }
                    }
                    break;
                case ActionType.BuyExpansion:
                    if (!_needToExpand) {
                        // With no pending need to expand, expansion gets rank 2 instead of its
                        // table value.
                        action.sortValue = 2;
                    }
                    break;
                case ActionType.StartCityProject:
                    // Starts at 10000 and drops by amount times tier cost for each cost item: 5
                    // items at tier 3 and 10 at tier 2 give 10000 - 15 - 20 = 9965. Items missing
                    // from the database subtract nothing.
                    action.sortTieBreaker = 10000;

                    var projectAction = action as CitySimulationActionStartCityProject;
                    foreach (ProtoItemAmount item in projectAction.Project.Costs) {
                        ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(item.item);
                        if (protoItem != null) {
                            action.sortTieBreaker -= item.amount * (int)protoItem.tierCost;
                        }
                    }
                    break;
                case ActionType.OrderProductionGoods:
                    var orderAction = action as CitySimulationActionOrderProduction;
                    // The first reward-to-cost ratio times 100, truncated: reward 3 and cost 2
                    // give 150.
                    action.sortTieBreaker = (int)(((float)orderAction._orderType.investment.rewards[0].amount / (float)orderAction._orderType.investment.costs[0].amount) * 100f);
                    break;
            }
        }
    }

    private void OnActionFailed(CitySimulationAction failedAction) {
        if (failedAction.failReason == ActionFailure.NoBuildableSpace) {
            _needToExpand = true;
        } else if (failedAction.failReason == ActionFailure.NoAOEBonusApplied) {
            _lastDecoFailedToGiveAOE = true;
        }
    }

    private void OnActionPerformed(CitySimulationAction performedAction) {
        if (performedAction.actionType == ActionType.BuyExpansion) {
            _needToExpand = false;
        }
    }
}
