// Festivals, from the host. A level-5 city (src/Resources/TestBlobs/FestivalCity.txt) owns rebuilt festival grounds
// whose last round ended long ago, and a specialist house of its own; on load the festival begins a new round with
// orders for the city's specialists. Tapping the grounds opens the festival dialog; each order is selected and
// supplied from the inventory with its reward; once all are done the festival is completed for its bonus rewards,
// and the grounds then show the cooldown dialog. The first round of newly rebuilt grounds starts the festival tutorial.
// Help can be asked for orders, up to a quota for everyone; past it the festival offers to join a guild. A round
// nobody has touched can be dismissed, and the cooldown that follows rushed. A guild member visiting from the guild
// chat donates to an asked order, which the asker's next session shows helped.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using ServiceStandIns;
using UnityEngine;
using Xunit;

public class FestivalTests
{
	[Fact]
	public void TheFestivalsOrdersAreSuppliedAndTheFestivalCompletesIntoItsCooldown()
	{
		string data = SavedCity.FromTestBlob("FestivalCity.txt");
		HostRun first = HostRun.Start(data, "wait 5", "screen", "tap Festival_Fair", "wait 1", "screen", "quit");
		string dialog = first.Screens()[1];
		Assert.Contains("dialog FestivalDialog", dialog);
		Assert.Contains(@"label NoOrder ""Festival_SelectOrder""", dialog);
		Assert.Contains("button CompleteButton (disabled)", dialog);
		List<string> cells = Regex.Matches(dialog, @"button FestivalOrderCell at \((\d+),(\d+)\)").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToList();
		Assert.NotEmpty(cells);
		// The round's time left, each order's held/asked and each reward's amount (the permits' is the 3 granted below).
		Assert.Matches(@"label TimeLabel ""23h \d+m left""", dialog);
		Assert.Equal(cells.Count, Regex.Matches(dialog, @"label OrderAmount ""\d+/\d+""").Count);
		Assert.Equal(Regex.Matches(dialog, "label RewardAmount").Count, Regex.Matches(dialog, @"label RewardAmount ""x\d+""").Count);
		Assert.Contains(@"label RewardAmount ""x3""", dialog);

		// The round's orders were saved; the next start shows the same ones. Each is selected and supplied.
		List<string> commands = new List<string> { "wait 2", "screen", "tap Festival_Fair", "wait 1" };
		foreach (string cell in cells)
		{
			commands.AddRange(new[] { "tap " + cell, "wait 1", "screen", "tap SupplyButton", "wait 1" });
		}
		commands.AddRange(new[] { "screen", "tap CompleteButton", "wait 2", "screen", "tap Festival_Fair", "wait 1", "screen", "quit" });
		HostRun run = HostRun.Start(data, commands.ToArray());
		List<string> screens = run.Screens();
		int xp = HostRun.Hud(screens[0], "Xp");

		// A selected order shows what it takes (held/needed) and can be supplied.
		string selected = screens[1];
		Assert.Matches(@"label CostAmount ""\d+/\d+""", selected);
		Assert.Contains("button SupplyButton", selected);

		// All supplied: every cell is stamped done, the orders' rewards are in, and the festival can be completed.
		string done = screens[cells.Count + 1];
		Assert.Equal(cells.Count, Regex.Matches(done, "sprite DoneStamp").Count);
		Assert.Contains(@"label AllDone ""Festival_AllOrdersDone""", done);
		Assert.Contains("button CompleteButton at", done);
		int afterOrders = HostRun.Hud(done, "Xp");
		Assert.True(afterOrders > xp);

		// Completing grants the bonus rewards and closes the dialog; the grounds now show the cooldown.
		string completed = screens[cells.Count + 2];
		Assert.DoesNotContain("dialog FestivalDialog", completed);
		Assert.True(HostRun.Hud(completed, "Xp") > afterOrders);
		Assert.Contains("dialog FestivalCooldown", screens[cells.Count + 3]);

		JsonElement components = SavedCity.Read(data).GetProperty("Components");
		Assert.Equal(3, components.GetProperty("Inventory_Currency").GetProperty("items").GetProperty("Permits").GetInt32());
		Assert.Equal(1, components.GetProperty("FestivalManager").GetProperty("Festival_Fair").GetProperty("k").GetInt32());
	}

	[Fact]
	public void TheFirstRoundBeginsWhenTheRebuiltGroundsAreFinishedAndItsTutorialOpensTheFestival()
	{
		// The grounds' rebuild time is over (FestivalWaitingCity.txt); its construction pick finishes the rebuild, which
		// begins the first round and the festival tutorial, whose step opens the festival dialog and completes.
		string data = SavedCity.FromTestBlob("FestivalWaitingCity.txt");
		HostRun run = HostRun.Start(data, "wait 3", "screen", "tap Pick_ConstructionTap", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("pick Pick_ConstructionTap over Festival_Fair", screens[0]);
		Assert.Contains("dialog FestivalDialog", screens[1]);
		Assert.Contains("button FestivalOrderCell", screens[1]);

		JsonElement components = SavedCity.Read(data).GetProperty("Components");
		Assert.Equal(1, components.GetProperty("SVSequenceManager").GetProperty("c").GetProperty("FTUE_L16_1").GetInt32());
		Assert.Equal(1, components.GetProperty("Inventory_Flags").GetProperty("items").GetProperty("FestivalTutorialComplete").GetInt32());
	}

	[Fact]
	public void HelpIsAskedForOrdersUntilTheOpenQuotaIsUsedThenTheFestivalOffersAGuild()
	{
		string data = SavedCity.FromTestBlob("FestivalCity.txt");
		HostRun first = HostRun.Start(data, "wait 5", "tap Festival_Fair", "wait 1", "screen", "quit");
		List<string> cells = Regex.Matches(first.Screens()[0], @"button FestivalOrderCell at \((\d+),(\d+)\)").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToList();

		// Three asks go to everyone (Festival_RequestLimit_Anyone); with no guild the fourth offers to join one.
		List<string> commands = new List<string> { "wait 2", "tap Festival_Fair", "wait 1" };
		for (int i = 0; i < 4; i++)
		{
			commands.AddRange(new[] { "tap " + cells[i], "wait 1", "screen", "tap AskButton", "wait 2" });
		}
		commands.AddRange(new[] { "screen", "tap JoinButton", "wait 1", "screen", "quit" });
		List<string> screens = HostRun.Start(data, commands.ToArray()).Screens();
		Assert.Contains(@"label AskAllLabel ""Festival_AskAll""", screens[0]);
		Assert.Equal(3, Regex.Matches(screens[3], "sprite AskedIcon").Count);
		Assert.Contains(@"label AskNoGuildLabel ""Festival_AskNoGuild""", screens[3]);
		// Asked orders keep the round from being dismissed.
		Assert.Contains("button DismissButton (disabled)", screens[3]);
		Assert.Contains("dialog FestivalJoinGuildDialog", screens[4]);
		// Without a guild building the market opens on it.
		Assert.DoesNotContain("dialog Festival", screens[5]);
		Assert.Contains("dialog MarketDialog", screens[5]);
	}

	[Fact]
	public void AnUntouchedRoundIsDismissedIntoItsCooldownWhichIsRushedIntoTheNextRound()
	{
		string data = SavedCity.FromTestBlob("FestivalCity.txt");
		List<string> screens = HostRun.Start(data, "wait 5", "tap Festival_Fair", "wait 1", "screen", "tap DismissButton", "wait 1", "screen",
			"tap AcceptButton", "wait 1", "screen", "tap Festival_Fair", "wait 1", "screen", "tap RushButton", "wait 1", "screen",
			"tap Festival_Fair", "wait 1", "screen", "quit").Screens();
		Assert.Contains("button DismissButton at", screens[0]);
		Assert.Contains("dialog FestivalDismiss", screens[1]);
		Assert.Contains(@"label TimeLabel ""The next round starts in 1h.""", screens[1]);
		Assert.DoesNotContain("dialog Festival", screens[2]);
		Assert.Contains("dialog FestivalCooldown", screens[3]);
		Assert.Contains("button RushButton", screens[3]);
		Assert.DoesNotContain("dialog Festival", screens[4]);
		Assert.Contains("dialog FestivalDialog", screens[5]);
		Assert.Contains("button FestivalOrderCell", screens[5]);
	}

	// Two players of one guild, each with the festival city and a guild hall bought on the market's industry tab and
	// placed beside the city; one creates the guild, the other joins it. The round repeats its three stacks in turn, so
	// orders 0 and 3 (the first column's top two cells) ask for the same; the asker asks help for both. The other
	// member, holding one stack of it, visits from the festival tile in the guild chat: the visited festival's dialog
	// opens by itself, the donation to order 0 goes through and the one to order 3 is refused. At home the donor pays
	// the stack and gets the order's rewards, with the donor's own festival as it was; the asker's next session shows
	// order 0 helped, with the helper's mini profile.
	[Fact]
	public void AGuildMemberVisitingFromTheChatDonatesToOneAskedOrderWhichTheAskersNextSessionShowsHelped()
	{
		string store = HostRun.NewPlayerFolder();
		string asker = SavedCity.FromTestBlob("FestivalCity.txt", store);
		string visitor = SavedCity.FromTestBlob("FestivalCity.txt", store);
		string[] guildHall = { "wait 1", "tap MarketButton", "wait 1", "tap 726 290", "wait 1", "drag 850 140 900 480", "wait 1", "tap ConfirmButton", "wait 3", "tap GuildHall_L1", "wait 1" };
		HostRun.StartWithStore(asker, store, guildHall.Concat(new[] { "tap TabCreate", "wait 0.5", "type NameInput Builders", "tap CreateButton", "wait 2",
			"tap CloseButton", "wait 1", "tap Festival_Fair", "wait 1", "tap 240 510", "wait 1", "tap AskButton", "wait 2", "tap 240 395", "wait 1", "tap AskButton", "wait 2", "quit" }).ToArray());
		HostRun.StartWithStore(visitor, store, guildHall.Concat(new[] { "tap MoreInfoButton", "wait 1", "tap JoinButton", "wait 2", "quit" }).ToArray());
		JsonElement orders = Components(asker).GetProperty("FestivalManager").GetProperty("Festival_Fair").GetProperty("o");
		Assert.Equal(orders[0].GetProperty("i").GetString(), orders[3].GetProperty("i").GetString());
		string[] stack = orders[0].GetProperty("i").GetString().Split("__");
		ServiceHost.StoreRoot = store;
		try
		{
			using (InProcessGame game = new InProcessGame(visitor))
			{
				game.Run("wait 1");
				InventoryHelper.RemoveItem(stack[0], InventoryHelper.GetItemCount(stack[0]) - int.Parse(stack[1]), "test");
				game.Run("wait 1");
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
		JsonElement before = Components(visitor);

		List<string> screens = HostRun.StartWithStore(visitor, store, "wait 2", "tap GuildChatButton", "wait 3", "screen", "tap VisitButton", "wait 4", "screen",
			"tap 240 510", "wait 1", "tap DonateButton", "wait 2", "tap 240 395", "wait 1", "screen", "tap DonateButton", "wait 2", "tap CloseButton", "wait 1",
			"tap Festival_Fair", "wait 1", "screen", "tap CloseButton", "wait 1", "tap ExitVisitButton", "wait 6", "quit").Screens();
		Assert.Contains("button VisitButton", screens[0]);
		Assert.Contains("hud HUD_Visit", screens[1]);
		Assert.Contains("dialog FestivalDialog", screens[1]);
		Assert.Contains("button DonateButton (disabled)", screens[2]);
		// A tap on the visited grounds opens the dialog again, with order 0 done.
		Assert.Contains("sprite DoneStamp festival_order_done at (240,510)", screens[3]);

		// At home the donation's transaction pays the stack and gives the order's rewards, once.
		JsonElement after = Components(visitor);
		Assert.Equal(0, Count(after, "Inventory_Specialists", stack[0]));
		foreach (JsonElement reward in orders[0].GetProperty("r").EnumerateArray())
		{
			string[] amount = reward.GetString().Split("__");
			Assert.Equal(Count(before, "Inventory_Currency", amount[0]) + int.Parse(amount[1]), Count(after, "Inventory_Currency", amount[0]));
		}
		Assert.Equal(before.GetProperty("FestivalManager").GetRawText(), after.GetProperty("FestivalManager").GetRawText());

		string helped = HostRun.StartWithStore(asker, store, "wait 3", "tap Festival_Fair", "wait 2", "screen", "quit").Screens()[0];
		Assert.Contains("sprite DoneStamp festival_order_done at (240,510)", helped);
		Assert.Contains("sprite MiniProfile", helped);
		Assert.Contains("sprite AskedIcon icon_ask_help at (195,440)", helped);
		orders = Components(asker).GetProperty("FestivalManager").GetProperty("Festival_Fair").GetProperty("o");
		Assert.Equal(DataFolder.GetPref(visitor, "SVGameManager.PlayerId"), orders[0].GetProperty("h").GetString());
		Assert.Equal("", orders[3].GetProperty("h").GetString());
	}

	private static JsonElement Components(string data)
	{
		return SavedCity.Read(data).GetProperty("Components");
	}

	private static int Count(JsonElement components, string inventory, string item)
	{
		return components.GetProperty(inventory).GetProperty("items").TryGetProperty(item, out JsonElement count) ? count.GetInt32() : 0;
	}

	[Fact]
	public void TheActiveGroundsPlayTheirSetpieceAPeepDancingOnTheirStage()
	{
		// In the test process, which sees where the peeps stand: the active state's setpiece (festival_fair_active_anim)
		// brings a peep onto the grounds' Stage, where it dances and then fades away.
		using (InProcessGame game = new InProcessGame(SavedCity.FromTestBlob("FestivalCity.txt")))
		{
			game.Run("wait 3");
			FestivalBuildingState active = Object.FindObjectsOfType<FestivalBuildingState>().Single(s => s.setpieceAnimation == "festival_fair_active_anim");
			Vector3 stage = active.transform.Find("Stage").position;
			Assert.Contains(Object.FindObjectsOfType<Peep>(), p => p.transform.position == stage);
			game.Run("wait 30");
			Assert.DoesNotContain(Object.FindObjectsOfType<Peep>(), p => p.transform.position == stage);
		}
	}
}
