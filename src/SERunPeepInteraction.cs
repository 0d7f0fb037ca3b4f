/*
 * Starts an interaction on a peep found through _peepFinder and finishes right away, without
 * waiting for the interaction to end. Validation requires a valid finder and, for Animate, an
 * animation name. OnStart fails if no peep is found. Otherwise RunInteractionOnPeep starts either
 * an endless walk or a timed animation.
 */
using UnityEngine;

public class SERunPeepInteraction : SVSequenceEffect
{

    protected enum PeepInteractionType
    {
        WalkForever,
        Animate
    }
    
    [SerializeField]
    protected GameObjectFinder _peepFinder;
    [SerializeField]
    protected PeepInteractionType _peepInteraction;

    //Animation settings
    [SerializeField]
    protected string _animationName;
    [SerializeField]
    protected float _animationDuration;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        if (!_peepFinder.IsValid)
        {
            Fail("No Peep Finder specified to get the peep to move");
            return;
        }

        if (!_peepFinder.ValidateFinder())
        {
            Fail ("Validation failed for peep finder!");
            return;
        }
        
        // Only the name is required; _animationDuration is passed through unchecked.
        if (_peepInteraction == PeepInteractionType.Animate && string.IsNullOrEmpty(_animationName))
        {
            Fail("The Animate interaction requires an animation to run");
            return;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        GameObject peepGO = null;
        // The finder is queried at start rather than during validation, so the peep must exist
        // when the step runs.
        if (!_peepFinder.TryGetTarget(out peepGO))
        {
            Fail("No Peep found to run an interaction on");
            return;
        }
        
        RunInteractionOnPeep(peepGO);
        Finish();
    }

    void RunInteractionOnPeep(GameObject peepGO)
    {
        PeepInteractionController peepComponent = peepGO.GetComponent<PeepInteractionController>();
        switch (_peepInteraction)
        {
            case PeepInteractionType.WalkForever:
                // RunInteraction stops any interaction the peep was already running.
                peepComponent.RunInteraction(new PIWalkForever());
                break;
            case PeepInteractionType.Animate:
                // _animationName and _animationDuration are used only for the Animate case.
                peepComponent.RunInteraction(new PIAnimate(_animationName, _animationDuration));
                break;
            default:
                Fail("Unknown Peep Interaction selected");
                break;
        }
    }

}
