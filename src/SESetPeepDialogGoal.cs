/*
 * Fills a peep dialog with a goal's localized intro text as a sequence step. Setup stores the goal
 * and callback and only logs errors when the intro peep, its data or dialog sprite, or the intro
 * key in the Goals package is missing. OnStart reads the stored goal, so Setup must run first. It
 * then inits the dialog found through the identifier and finishes at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;
using Valteren.Main;

/**
* This sequence effect sets the text in a dialog instance from the peepID
*/
public class SESetPeepDialogGoal : SVSequenceEffect
{
    /// <summary>
    /// Localization package that Setup checks for the goal's intro key.
    /// </summary>
    private const string package = "Goals";

	[Tooltip("The dialog identifier which will be used to set the dialog instance's text")]
	[SerializeField]
    protected SVSequenceDialogIdentifier _dialogIdentifier;

    private ProtoGoal _goal;
    private System.Action _callback = null;

    public SESetPeepDialogGoal()
    {
    }

    /// <summary>
    /// Checks here only log; a goal that fails them is still stored and used by OnStart.
    /// </summary>
    public void Setup(ProtoGoal goal, System.Action callback)
    {
        _goal = goal;
        _callback = callback;
        string proto = _goal.GetIntroPeepID();
        if (string.IsNullOrEmpty(proto))
        {
            Debug.LogError("No peep specified to provide the narrative for the goal!");
        }
        else
        {
            var protoPeep = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(proto);
            
            if (protoPeep == null)
            {
                Debug.LogError("Could not find a peep with id " + proto + " to use for the narrative!");
            }
            else if (string.IsNullOrEmpty(protoPeep.dialogSprite))
            {
                Debug.LogError("No dialog sprite specified for peep " + proto + " !");
            }
        }

        if (!ZLoc.Exists(package, _goal.introKey))
        {
            Debug.LogError("No " + _goal.introKey + " specified to provide the narrative for the goal!");
        }
    }

	protected override void OnValidateTask()
	{
		base.OnValidateTask();
		if(_dialogIdentifier == null || !_dialogIdentifier.ValidateFinder())
		{
			Fail("No dialog identifier or id specified to hide the dialog!");
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
	    // With no resolved asset the node completes without touching any dialog.
	    if (_dialogIdentifier.cachedAsset == null)
	    {
	        Finish();
            return;
	    }
		PeepDialog dialog = _dialogIdentifier.cachedAsset.GetComponent<PeepDialog>();
	    Dictionary<string, object> replacements = GoalObject.GetTextReplacements();
		string text = LocHelper.TGoals(_goal.introKey, replacements);

		dialog.Init(string.Empty, text, 
              _goal.GetIntroPeepID(),
		      true,     //has next button
		      _callback); //callback

        // The callback goes to the dialog, so this node does not wait for the player.
        Finish();
	}
}
