/*
 * Base for strategies that choose one simulation action from a candidate list; subclasses set
 * StrategyType and update the description fields that the two getters return.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class CitySimulationStrategy {
    public StrategyTypes StrategyType { get; protected set; }
    protected string _prevActionDescription = "Unknown";
    protected string _nextActionDescription = "Unknown";

    protected CitySimulationStrategy() { }
    /// <summary>
    /// Init and Destroy are empty hooks for subclasses to override.
    /// </summary>
    public virtual void Init() { }
    public virtual void Destroy() { }
    public abstract CitySimulationAction SelectAction(List<CitySimulationAction> actionList);

    public string GetNextMoveString() { return _nextActionDescription; }
    public string GetPrevMoveString() { return _prevActionDescription; }
}
