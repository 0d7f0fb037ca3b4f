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
			"tap GoalsButton", "wait 1", "screen", "tap CloseButton", "wait 1",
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

		// The goals dialog shows the active story goal and its task.
		Assert.DoesNotContain("dialog MotdDialog", screens[3]);
		Assert.Contains("dialog GoalInfoDialog", screens[3]);
		Assert.Contains(@"label FictionLabel ""Goal_BuildHouse_Text""", screens[3]);
		Assert.Contains(@"label TaskLabel ""Task_HaveBuilding_ID""", screens[3]);

		// The neighbour bar opens on its first tab.
		Assert.DoesNotContain("dialog GoalInfoDialog", screens[4]);
		Assert.DoesNotContain("TabFriends", screens[3]);
		Assert.Contains("TabFriends", screens[4]);
	}

	[Fact]
	public void TheInventoryButtonShowsOnceItsFlagIsSetAndOpensTheInventoryWithItsQuantities()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 1");
			Assert.DoesNotContain("InventoryButton", game.Screen());
			// TODO(issue 17): set by hand until its sequence FTUE_L2_1 (HUD_Inventory at level 2, /work/wt/flags.md) merges;
			// then reach level 2 instead (LevelUpCity.txt: "tap Cafe_L1", "wait 1", "tap CollectButton", "wait 2").
			FlagsHelper.SetFlag("HUD_Inventory");
			// Three specialists, as a harvest brings them, for the inventory to list.
			InventoryHelper.SpecialistInventory.Add("Pro_Chef", 3);
			game.Run("wait 1");
			Assert.Contains("button InventoryButton", game.Screen());
		}
		// The next session shows the button once the saved flags are loaded.
		HostRun run = HostRun.Start(data, "wait 1", "tap InventoryButton", "wait 1", "screen", "quit");
		string screen = run.Screens()[0];
		Assert.Contains("dialog CityInventoryDialog", screen);
		Assert.Contains(@"label TitleLabel ""Specialists_name""", screen);
		Assert.Contains("label QuantityLabel ", screen);
		Assert.Matches(@"label NameLabel ""Pro_Chef_name"".*\n  label AmountLabel ", screen);
	}
}
