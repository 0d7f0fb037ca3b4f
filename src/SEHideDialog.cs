/*
 * Sequence step that validates a dialog identifier and, on start, hides the dialog it caches.
 */
using UnityEngine;

public class SEHideDialog : SVSequenceEffect
{
	[SerializeField]
	[Tooltip("The dialog identifier which will be used to hide the dialog instance")]
	protected SVSequenceDialogIdentifier _dialogIdentifier = null;
	
	protected override void OnValidateTask()
	{
		base.OnValidateTask();
		
		if (_dialogIdentifier == null || !_dialogIdentifier.ValidateFinder())
		{
			this.Fail("No dialog identifier or id specified to hide the dialog!");
		}
	}

	protected override void OnStart()
	{
		base.OnStart();

		// No cached asset means nothing to hide, so the step finishes instead of failing.
		if (_dialogIdentifier.cachedAsset == null)
		{
			this.Finish();
		}
		else
		{
			_dialogIdentifier.HideInstance(null, false);
			this.Finish();
		}
	}
}
