// The play HUD's own buttons, from the host: the message-of-the-day icon (shown once its card was closed) opens the
// card again, the goals button opens the goals dialog on the active goal, and the neighbour button opens the bar.
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class HudTests
{
	[Fact]
	public void TheHudButtonsOpenTheirDialogs()
	{
		string data = HostRun.NewDataFolder();
		Directory.CreateDirectory(Path.Combine(data, "Services", "ClientProperty"));
		File.WriteAllText(Path.Combine(data, "Services", "ClientProperty", "values.json"), "{\"MotdAutopopList\": \"Motd_Welcome\"}");

		HostRun run = HostRun.Start(data,
			"wait 2", "screen", "tap CloseButton", "wait 2", "screen",
			"tap MotdHudIcon", "wait 1", "screen", "tap CloseButton", "wait 1",
			"tap GoalsButton", "wait 2", "tap CloseButton", "wait 2", "screen", "tap CloseButton", "wait 1",
			"tap NeighborBarButton", "wait 1", "screen",
			"quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		// Each screen ends with the world objects in view.
		string[] screens = Regex.Split(run.Output.Replace("\r", "").TrimEnd(), @"(?<=^world [^\n]*\n)(?!world )", RegexOptions.Multiline);
		Assert.Equal(5, screens.Length);

		// The closed card leaves its icon on the HUD; the icon opens the card again.
		Assert.DoesNotContain("MotdHudIcon", screens[0]);
		Assert.DoesNotContain("dialog MotdDialog", screens[1]);
		Assert.Contains("button MotdHudIcon", screens[1]);
		Assert.Contains(@"label TitleLabel ""Motd_Welcome_Title""", screens[2]);

		// The goals dialog shows the active story goal and its task (after its peep's intro).
		Assert.DoesNotContain("dialog MotdDialog", screens[3]);
		Assert.Contains("dialog GoalInfoDialog", screens[3]);
		Assert.Contains(@"label FictionLabel ""Goal_BuildHouse_Text""", screens[3]);
		Assert.Contains(@"label TaskLabel ""Have 2 House_name""", screens[3]);

		// The neighbour bar opens on its first tab.
		Assert.DoesNotContain("dialog GoalInfoDialog", screens[4]);
		Assert.DoesNotContain("TabFriends", screens[3]);
		Assert.Contains("TabFriends", screens[4]);
	}

	[Fact]
	public void TheInventoryButtonShowsOnceItsFlagIsSetAndOpensTheInventoryWithItsQuantities()
	{
		// The button comes with level 2 (its flag HUD_Inventory); the inventory shows its specialists' total of its cap.
		Assert.DoesNotContain("InventoryButton", HostRun.Start(HostRun.NewDataFolder(), "wait 1", "screen", "quit").Screens()[0]);
		HostRun run = HostRun.Start(HostRun.LevelTwoDataFolder(), "wait 1", "tap InventoryButton", "wait 1", "screen", "tap UpgradeButton", "wait 1", "screen", "quit");
		string screen = run.Screens()[0];
		Assert.Contains("dialog CityInventoryDialog", screen);
		Assert.Contains(@"label TitleLabel ""Specialists_name""", screen);
		Assert.Contains(@"label QuantityLabel ""0/30""", screen);
		// Its upgrade (30 to 40) shows its three costs, each held/needed: coins, permits, keys.
		screen = run.Screens()[1];
		Assert.Matches(@"label FromAmountLabel ""30""(.*\n)*  label ToAmountLabel ""40""", screen);
		Assert.Matches(@"label Amount ""\d+/100"" .*\n  label Amount ""0/2"" .*\n  label Amount ""0/4"" ", screen);
	}
}
