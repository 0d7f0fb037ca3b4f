// Goals, from the host: the starting house counts toward the first goal; a city saved with that goal's task done
// (src/Resources/TestBlobs/GoalCollectCity.txt) collects it in the goals dialog, and the factory's order advances the
// next goal of the chain, whose goal is collected there too. A started goal is introduced by its peep first; the goal's
// peep stands in the city, her pick opening her dialog and, once the goal is finished, collecting it.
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
	public void TheGoalsPeepStandsInTheCityWithItsPickThatOpensItsStoryAndCollectsItOnceFinished()
	{
		// In a new city the first goal's peep walks from the bus stop with the goal's pick over her; tapped, it opens her
		// dialog with the goal's story. With the second house built her completed pick collects the goal.
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 10", "screen", "tap GoalPick_Female_Sam", "wait 1", "screen", "tap CloseButton", "wait 1",
			"tap CloseButton", "wait 1", "tap MarketButton", "wait 1", "drag 430 140 430 420", "wait 1", "tap ConfirmButton", "wait 12", "screen",
			"tap GoalCompletedPick_Female_Sam", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("pick GoalPick_Female_Sam over peep_", screens[0]);
		Assert.Contains("dialog PeepDialog", screens[1]);
		Assert.Contains(@"label BodyLabel ""Goal_BuildHouse_Body""", screens[1]);
		Assert.Contains("pick GoalCompletedPick_Female_Sam over peep_", screens[2]);
		Assert.Equal(HostRun.Hud(screens[2], "Xp") + 10, HostRun.Hud(screens[3], "Xp"));
		Assert.Equal("[\"Goal_BuildHouse\"]", SavedGoals(data).GetProperty("f").GetRawText());
	}

	[Fact]
	public void AStartedGoalIsIntroducedByItsPeepBeforeTheGoalsDialogOpens()
	{
		// A new player's first goal, started in the tutorial's session, has its intro string in the shipped table.
		HostRun run = HostRun.Start(HostRun.NewPlayerFolder(), "wait 3", "tap CloseButton", "wait 1", "tap CloseButton", "wait 1", "tap GoalsButton", "wait 2", "screen",
			"tap CloseButton", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("dialog PeepDialog", screens[0]);
		Assert.Contains(@"label BodyLabel ""Hi, I'm Sam! Our town needs more homes. Could you build a second house?""", screens[0]);
		Assert.DoesNotContain("dialog GoalInfoDialog", screens[0]);
		Assert.DoesNotContain("dialog PeepDialog", screens[1]);
		Assert.Contains(@"label FictionLabel ""Goal_BuildHouse_Text""", screens[1]);
		// Its task reads its count and building (Task_HaveBuilding_ID).
		Assert.Contains(@"label TaskLabel ""Have 2 House_name""", screens[1]);
		Assert.Contains(@"""Chapter 1""", screens[1]);
	}
}
