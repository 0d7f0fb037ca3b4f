using UnityEngine;

/// <summary>
/// Sequence Effect that sets up the PeepDialog with the default name your city
/// contents.
/// </summary>
public class SESetPeepDialogNameYourCity : SVSequenceEffect
{
	protected override void OnStart()
	{
		base.OnStart();
		
		// Fails right away when no PeepDialog is open.
		if (SVUIManager.Instance.IsDialogOpen("PeepDialog"))
		{
			AttachToPeepDialog();
		}
		else
		{
			Fail("Dialog with dialog identifier ' PeepDialog ' must be open!");
		}
	}
	
	private void AttachToPeepDialog()
	{
		foreach (SVDialog dialog in SVUIManager.Instance.GetOpenDialogs())
		{
			// Only the first open dialog with this id is set up. The loop breaks after Finish.
			if (dialog.dialogIdentifier == "PeepDialog")
			{
				PeepDialog peepDialog = dialog as PeepDialog;
				peepDialog.InitNameYourCity("Female_Sam", string.Empty);
				Finish();
				break;
			}
		}
		
		if (!Done)
		{
			Fail("Dialog with dialog identifier ' PeepDialog ' must be open!");
		}
	}
}
