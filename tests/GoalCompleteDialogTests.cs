// The goal newspaper (in the test process, which supplies the one string the game's table lacks). A city saved with
// its first story goal's task done (src/Resources/TestBlobs/GoalCollectCity.txt) shows the goal ready to collect in
// the goals dialog; collecting it grants its rewards and, as the goal has a newspaper headline in the string table,
// the newspaper dialog follows with the headline; its button closes it.
using Wellezo.Dravalin.ZLocalization;
using Xunit;

public class GoalCompleteDialogTests
{
	[Fact]
	public void CollectingAGoalWithANewspaperHeadlineShowsTheNewspaper()
	{
		string data = SavedCity.FromTestBlob("GoalCollectCity.txt");
		using (InProcessGame game = new InProcessGame(data))
		{
			ZLoc.instance.SetText("Goals", "Goal_BuildHouse_NewspaperTitle", "Second house opens its doors");
			game.Run("wait 3", "screen", "tap GoalsButton", "wait 1");
			string goals = game.Screen();
			Assert.Contains("dialog GoalInfoDialog", goals);
			Assert.Contains("button CollectButton", goals);

			game.Run("tap CollectButton", "wait 2");
			string newspaper = game.Screen();
			Assert.DoesNotContain("dialog GoalInfoDialog", newspaper);
			Assert.Contains("dialog GoalCompleteDialog", newspaper);
			Assert.Contains(@"label TitleLabel ""Second house opens its doors""", newspaper);
			Assert.Contains(@"label SubtitleLabel ""Goal_BuildHouse_NewspaperSubtitle""", newspaper);
			Assert.Equal(550, HostRun.Hud(newspaper, "Coins"));

			game.Run("tap AcceptButton", "wait 1");
			Assert.DoesNotContain("dialog GoalCompleteDialog", game.Screen());
			Assert.True(GoalsManager.Instance.IsGoalComplete("Goal_BuildHouse"));
		}
	}
}
