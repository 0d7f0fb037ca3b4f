// Goals, from the host: the starting house counts toward the first goal; a city saved with that goal's task done
// (src/Resources/TestBlobs/GoalCollectCity.txt) collects it in the goals dialog, and the factory's order advances the
// next goal of the chain, whose goal is collected there too. A started goal is introduced by its peep first.
using System.Collections.Generic;
using System.Text.Json;
using Wellezo.Dravalin.ZLocalization;
using Xunit;

public class GoalsTests
{
	private static JsonElement SavedGoals(string data)
	{
		return SavedCity.Read(data).GetProperty("Components").GetProperty("GoalsManager");
	}

	[Fact]
	public void TheGoodsGoalAdvancesWhenGoodsAreOrderedAndItsRewardIsCollected()
	{
		// The starting house counts toward Goal_BuildHouse (two houses) as soon as it starts.
		string data = HostRun.NewDataFolder();
		HostRun.Start(data, "wait 6", "quit");
		JsonElement goal = Assert.Single(SavedGoals(data).GetProperty("a").EnumerateArray());
		Assert.Equal("Goal_BuildHouse", goal.GetProperty("id").GetString());
		Assert.Equal(1, goal.GetProperty("0").GetInt32());

		// Once its task is done it is collected: its reward is granted and the next goal of the chain starts.
		data = SavedCity.FromTestBlob("GoalCollectCity.txt");
		HostRun run = HostRun.Start(data, "wait 3", "tap GoalsButton", "wait 1", "screen", "tap CollectButton", "wait 2", "screen",
			"tap CloseButton", "wait 1", "tap Factory_L1", "wait 1", "tap ProductionOrderOption_Order_Goods_Small", "wait 2", "tap CloseButton", "wait 1",
			"tap GoalsButton", "wait 1", "tap CollectButton", "wait 2", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		// Each goal names its peep, whom the goals dialog's tabs show.
		Assert.DoesNotContain("[Error]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(HostRun.Hud(screens[0], "Xp") + 10, HostRun.Hud(screens[1], "Xp"));
		Assert.Contains(@"label FictionLabel ""Goal_MakeGoods_Text""", screens[1]);
		// A goods order completes Goal_MakeGoods; like every story goal it has a peep, so it is collected in the dialog.
		Assert.Equal(HostRun.Hud(screens[0], "Xp") + 20, HostRun.Hud(screens[2], "Xp"));
		Assert.Equal("[\"Goal_BuildHouse\",\"Goal_MakeGoods\"]", SavedGoals(data).GetProperty("f").GetRawText());
	}

	[Fact]
	public void AStartedGoalIsIntroducedByItsPeepBeforeTheGoalsDialogOpens()
	{
		// In the test process, which supplies the intro's string: its presence is what gives a goal an intro. The new
		// city's first goal has not been introduced yet.
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			ZLoc.instance.SetText("Goals", "Goal_BuildHouse_Intro", "Hi, I'm Sam! Could you build a second house?");
			game.Run("wait 1", "tap GoalsButton", "wait 2");
			string intro = game.Screen();
			Assert.Contains("dialog PeepDialog", intro);
			Assert.Contains(@"label BodyLabel ""Hi, I'm Sam! Could you build a second house?""", intro);
			Assert.DoesNotContain("dialog GoalInfoDialog", intro);

			game.Run("tap CloseButton", "wait 2");
			string goals = game.Screen();
			Assert.DoesNotContain("dialog PeepDialog", goals);
			Assert.Contains(@"label FictionLabel ""Goal_BuildHouse_Text""", goals);
		}
	}
}
