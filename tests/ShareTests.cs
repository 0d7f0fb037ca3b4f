// The goal-complete newspaper, in the test process: opened as the goals dialog opens it on collecting a goal, it
// captures the city through SharePanelScreenCapture (on the main camera) and shows the shot as its preview.
using UnityEngine;
using Xunit;

public class ShareTests
{
	[Fact]
	public void TheGoalCompleteNewspaperShowsAScreenshotOfTheCity()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			ProtoGoal goal = SVProtoDatabase.GetDataByTypeAndId<ProtoGoal>("Goal_BuildHouse");
			SVUIManager.Instance.QueueDialogByProtoId("GoalCompleteDialog", d => d.GetComponent<GoalCompleteDialog>().Setup(goal));
			Transform camera = Camera.main.transform;
			Vector3 cameraAt = camera.localPosition;
			game.Run("wait 1");
			Assert.Contains("dialog GoalCompleteDialog", game.Screen());

			UITexture preview = GameObject.Find("ScreenshotTexture").GetComponent<UITexture>();
			Assert.NotNull(preview.mainTexture);
			// A 1280x720 screen is shot at 1024x576 (at most 1024 on the long side).
			Assert.Equal(1024, preview.mainTexture.width);
			Assert.Equal(576, preview.mainTexture.height);
			Assert.Equal(cameraAt, camera.localPosition);

			game.Run("tap AcceptButton", "wait 1");
			Assert.DoesNotContain("GoalCompleteDialog", game.Screen());
		}
	}
}
