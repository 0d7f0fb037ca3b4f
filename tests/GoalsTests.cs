// Goals, from the host: the starting house counts toward the first goal; a city saved with that goal's task done
// (src/Resources/TestBlobs/GoalCollectCity.txt) collects it in the goals dialog, and the factory's order advances the
// next goal of the chain, whose goal is collected there too. A started goal is introduced by its peep first.
using System.Collections.Generic;
using System.Text.Json;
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

		// Once its task is done it is collected (after its peep's intro): its reward is granted (its newspaper is closed)
		// and the next goal of the chain starts.
		data = SavedCity.FromTestBlob("GoalCollectCity.txt");
		HostRun run = HostRun.Start(data, "wait 3", "tap GoalsButton", "wait 2", "tap CloseButton", "wait 1", "tap GoalsButton", "wait 1", "screen", "tap CollectButton", "wait 2", "tap AcceptButton",
			"wait 1", "tap GoalsButton", "wait 1", "screen",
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
		// A new player's first goal, started in the tutorial's session, has its intro string in the shipped table.
		HostRun run = HostRun.Start(HostRun.NewPlayerFolder(), "wait 3", "tap CloseButton", "wait 1", "tap GoalsButton", "wait 2", "screen",
			"tap CloseButton", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("dialog PeepDialog", screens[0]);
		Assert.Contains(@"label BodyLabel ""Hi, I'm Sam! Our town needs more homes. Could you build a second house?""", screens[0]);
		Assert.DoesNotContain("dialog GoalInfoDialog", screens[0]);
		Assert.DoesNotContain("dialog PeepDialog", screens[1]);
		Assert.Contains(@"label FictionLabel ""Goal_BuildHouse_Text""", screens[1]);
	}
}
