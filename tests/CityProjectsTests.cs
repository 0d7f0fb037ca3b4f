// City projects. In the test process: the spawn check runs every second, and the bus stop's drainer projects wait
// out their cooldown between searches instead of being searched for on every check. From the host, in a level-4 city
// that owns a specialist house and a job board (src/Resources/TestBlobs/ProjectsCity.txt): normal projects spawn on
// its streets and show as cards of the job board dialog; one is started there with its specialist cost and, after
// the board's cooldown, collected at the board with its rewards, its hearts shown on the HUD; another is dismissed
// (confirmed in a message dialog) and its dismissal rushed, which frees its card for a new project. In a level-5 city
// with a cafe on the street (TimedProjectCity.txt) a timed project's peep waits by the cafe; its pick opens the city
// project dialog, where it is started with its costs; when done its collect pick grants the rewards. A new city's job
// is started with a specialist bought for cash and collected at the board. In a level-3 city (PushbackCity.txt) whose
// experiment makes every funding draw a pushback, supplying the cafe schedules one that, once due, locks the house out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

public class CityProjectsTests
{
	[Fact]
	public void TheDrainerSearchWaitsOutItsCooldownAcrossSpawnChecks()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			game.Run("wait 3");
			long next = CityProjectsManager.Instance._nextDrainerSpawnTime;
			Assert.True(next >= SVTime.CurrentTime + 3000, "no cooldown after the first search");
			game.Run("wait 5");
			Assert.Equal(next, CityProjectsManager.Instance._nextDrainerSpawnTime);
		}
	}

	[Fact]
	public void AProjectIsStartedFromTheJobBoardAndCollectedThereAnotherIsDismissedAndTheDismissalRushed()
	{
		string data = SavedCity.FromTestBlob("ProjectsCity.txt");
		HostRun run = HostRun.Start(data,
			"wait 15", "screen", "tap JobBoard", "wait 1", "screen",
			"tap StartButton", "wait 1", "screen",
			"tap JobBoard", "wait 1", "screen", "tap OrderBoardCard1", "wait 1", "screen",
			"tap DismissButton", "wait 1", "screen", "tap OkButton", "wait 1", "screen",
			"tap RushButton", "wait 1", "screen", "tap CloseButton", "wait 1",
			"wait 65", "screen", "tap JobBoard", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();

		// The board lists the spawned projects; the first card is selected, with its cost and rewards.
		string board = screens[1];
		Assert.Contains("dialog OrderBoardDialog", board);
		Assert.Contains("button OrderBoardCard1", board);
		Assert.Matches(@"label JobTitle ""Project_\w+_name""", board);
		int rewardSum = Regex.Matches(board, @"label RewardAmount ""(\d+)""").Sum(m => int.Parse(m.Groups[1].Value));
		Assert.Contains("button StartButton", board);
		Assert.DoesNotContain("dialog OrderBoardDialog", screens[2]);

		// The second card: the board's cooldown after a start holds it back; it is dismissed after the confirmation,
		// its countdown shown, then rushed away.
		Assert.Contains("button StartDisabledButton", screens[4]);
		Assert.Contains("button DismissButton", screens[4]);
		Assert.Contains(@"label Title ""Orderboard_Dismiss_Title""", screens[5]);
		Assert.Contains("label DismissTimer", screens[6]);
		Assert.Contains("button RushButton", screens[6]);
		Assert.DoesNotContain("label DismissTimer", screens[7]);
		Assert.Contains("button DismissButton", screens[7]);

		// The started project waits at the board after its cooldown; a tap there collects it.
		Assert.Contains("pick Pick_CityProjectCollect over JobBoard", screens[8]);
		Assert.DoesNotContain("pick Pick_CityProjectCollect", screens[9]);
		JsonElement components = SavedCity.Read(data).GetProperty("Components");
		JsonElement currency = components.GetProperty("Inventory_Currency").GetProperty("items");
		int hearts = currency.TryGetProperty("Hearts", out JsonElement h) ? h.GetInt32() : 0;
		Assert.True(rewardSum > 0);
		// Every row the reward roll can pick (rewardTiltingChart) gives hearts as well as XP.
		Assert.True(hearts > 0, "the project's reward held no hearts");
		Assert.Equal(100 + rewardSum, currency.GetProperty("Xp").GetInt32() + hearts);
		// A city past level 3 shows its hearts on the HUD.
		Assert.Equal(hearts, HostRun.Hud(screens[9], "Hearts"));
		// Its cost: one of the specialists the city held three of.
		JsonElement specialists = components.GetProperty("Inventory_Specialists").GetProperty("items");
		Assert.Equal(5, specialists.GetProperty("Pro_Chef").GetInt32() + specialists.GetProperty("Pro_Mechanic").GetInt32());
	}

	[Fact]
	public void ANewCitysJobIsStartedWithABoughtSpecialistAndCollectedAtTheBoard()
	{
		// The job's van comes in from the road's end (Road_ProjectEntry) when the job is done. A level-1 city earns the
		// job's hearts but does not show them yet (HUD_Hearts comes at level 3).
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 15", "tap JobBoard", "wait 1", "tap StartButton", "wait 1", "tap BuyButton",
			"wait 65", "screen", "tap JobBoard", "wait 2", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Contains("pick Pick_CityProjectCollect over JobBoard", screens[0]);
		Assert.DoesNotContain("pick Pick_CityProjectCollect", screens[1]);
		Assert.True(HostRun.Hud(screens[1], "Xp") > HostRun.Hud(screens[0], "Xp"));
		Assert.True(SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Currency").GetProperty("items").GetProperty("Hearts").GetInt32() > 0);
		Assert.DoesNotContain("HeartsAmount", screens[1]);
	}

	[Fact]
	public void ATimedProjectIsStartedFromItsDialogAndCollectedAtItsPeep()
	{
		string data = SavedCity.FromTestBlob("TimedProjectCity.txt");
		HostRun run = HostRun.Start(data, "wait 8", "screen", "tap TimedIcon", "wait 1", "screen", "tap StartButton", "wait 1", "screen",
			"wait 125", "screen", "tap CollectIcon", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("pick Pick_CityProjectTimed over peep", screens[0]);

		string dialog = screens[1];
		Assert.Contains("dialog CityProjectDialog", dialog);
		Assert.Contains(@"label Title ""BlockParty01_name""", dialog);
		Assert.Contains(@"label DescriptionLabel ""TimedCityProject_description""", dialog);
		Assert.Matches(@"label TimedLabel ""\d+m \d+s""", dialog);
		Assert.DoesNotContain("button DismissButton", dialog);

		// Started: the dialog closes and its peep works; when done it waits with the collect pick, which grants the
		// rewards.
		Assert.DoesNotContain("dialog CityProjectDialog", screens[2]);
		Assert.Contains("pick Pick_CityProjectWorking over peep", screens[2]);
		Assert.Contains("pick Pick_CityProjectCollect over peep", screens[3]);
		Assert.DoesNotContain("Pick_CityProjectCollect", screens[4]);
		Assert.True(HostRun.Hud(screens[4], "Xp") > HostRun.Hud(screens[3], "Xp"));

		// Its specialist costs were taken.
		JsonElement specialists = SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Specialists").GetProperty("items");
		Assert.True(specialists.GetProperty("Pro_Chef").GetInt32() + specialists.GetProperty("Pro_Mechanic").GetInt32() < 6);
	}

	[Fact]
	public void AFundedBusinessSchedulesAPushbackThatLocksAHouseOutUntilItIsPaidForAndDone()
	{
		// The zoo's chefs qualify the pushback; the specialist house beside the cafe is the city's only house.
		string data = SavedCity.FromTestBlob("PushbackCity.txt");
		Directory.CreateDirectory(Path.Combine(data, "Services", "Experiments"));
		File.WriteAllText(Path.Combine(data, "Services", "Experiments", "experiments.json"),
			@"[{""name"": ""EveryFundingAPushback"", ""overrides"": [{""id"": ""CityProjectDataTables"", ""field"": ""15"", ""value"": 10}]}]");
		HostRun.Start(data, "wait 2", "tap Cafe_L1", "wait 1", "tap Pick_FundWithGoods", "wait 1", "tap GoodsSupplyButton", "wait 5", "quit");
		// Saved with its time, 10 to 30 minutes on (CityProjects_PushbackEvent_Delay_Min/Max).
		long delay = SavedCity.Read(data).GetProperty("Components").GetProperty("CityProjectsManager").GetProperty("pbse")
			.EnumerateObject().Single().Value.GetInt64() - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		Assert.InRange(delay, 590, 1810);

		HostRun run = HostRun.Start(data, "wait " + (delay + 3), "screen", "tap House_Pro", "wait 1", "screen", "tap CloseButton", "wait 1",
			"tap PushbackIcon", "wait 1", "tap StartButton", "wait 1", "screen", "tap BuyButton", "wait 125", "screen",
			"tap CollectIcon", "wait 2", "screen", "tap House_Pro", "wait 3", "screen", "quit");
		List<string> screens = run.Screens();
		// The house, charged by the supply, is locked out: a tap opens the pushback's dialog and collects nothing.
		Assert.Contains("pick Pick_CityProjectPushback over House_Pro", screens[0]);
		Assert.Contains(@"label Title ""Pushback_", screens[1]);
		Assert.Contains(@"label DescriptionLabel ""PushbackCityProject_description""", screens[1]);
		Assert.Equal(HostRun.Hud(screens[0], "Coins"), HostRun.Hud(screens[1], "Coins"));
		int[] rewards = Regex.Matches(screens[1], @"label CostAmount ""(\d+)""").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

		// Opened from its pick, the dialog's start with no chef is refused; the chef bought for premium currency pays it.
		Assert.Contains(@"label MissingItemsLabel ""1 Pro_Chef_name""", screens[2]);
		Assert.Contains("dialog CityProjectDialog", screens[2]);
		Assert.Equal(HostRun.Hud(screens[2], "HC") - 1, HostRun.Hud(screens[3], "HC"));

		// Done: its collect pick gives the hearts and XP, and the house is released, so a tap collects its drop.
		Assert.Contains("pick Pick_CityProjectCollect over House_Pro", screens[3]);
		Assert.Equal(HostRun.Hud(screens[3], "Hearts") + rewards[0], HostRun.Hud(screens[4], "Hearts"));
		Assert.Equal(HostRun.Hud(screens[3], "Xp") + rewards[1], HostRun.Hud(screens[4], "Xp"));
		Assert.DoesNotContain("Pick_CityProject", screens[4]);
		Assert.Equal(HostRun.Hud(screens[4], "Coins") + 20, HostRun.Hud(screens[5], "Coins"));
	}
}
