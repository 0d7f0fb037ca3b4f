/*
 * Opens the dialog for any festival and finishes once the FestivalDialog open notification
 * arrives, failing early without a manager or festival.
 */
using UnityEngine;

public class SEOpenFestivalDialog : SVSequenceEffect {
	
	protected override void OnStart() {
		FestivalManager fManager = FestivalManager.Instance;
		if(fManager == null) {
			Fail("Festival Manager is null!");
			return;
		}
		
		Festival festival = fManager.GetAnyFestival();
		if(festival == null) {
			Fail("Festival manager has no festival data!");
			return;
		}
		
		SVEngineNotifications.UIOpenDialog += DialogOpened;
		FestivalDialog.Open(festival);
	}
	
	private void DialogOpened(string dialogId) {
		if(dialogId == "FestivalDialog") {
			// Unsubscribing first means later dialog openings cannot call Finish again.
			SVEngineNotifications.UIOpenDialog -= DialogOpened;
			Finish();
		}
	}
}
