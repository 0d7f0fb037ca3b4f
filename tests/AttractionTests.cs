// An attraction from the host, in a saved city that has one (src/Resources/TestBlobs/ZooCity.txt): its dialog starts a
// visit for coins; a finished visit is collected in the dialog, or by tapping the attraction, and draws a specialist
// from the loot deck of the attraction's mastery level, which each collected visit raises. A loot deck deals its drops
// in their shares, across a restart.
using System.Collections.Generic;
using System.Text.Json;
using Xunit;

public class AttractionTests
{
	[Fact]
	public void AFinishedVisitPaysItsRewardsAndASpecialistFromTheDeckOfTheMasteryLevel()
	{
		string data = SavedCity.FromTestBlob("ZooCity.txt");
		HostRun run = HostRun.Start(data,
			"tap Attraction_Zoo", "wait 1", "screen",
			"tap StartButton", "wait 1", "screen",
			"wait 61", "screen",
			"tap CollectButton", "wait 1", "screen",
			"tap Attraction_Zoo", "wait 1", "screen",
			"tap StartButton", "wait 1", "screen", "tap RushButton", "wait 1", "screen",
			"tap CloseButton", "wait 1", "screen",
			"tap Attraction_Zoo", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// The visit costs 20 coins and takes a minute; the deck of mastery level 0 gives Pro_Chef.
		Assert.Contains("dialog AttractionDialog", screens[0]);
		Assert.Matches(@"sprite StartButton button_green at \(\d+,\d+\)\n(  .*\n)*  label CostLabel ""20""", screens[0]);
		Assert.Contains(@"label TimeLabel ""1m""", screens[0]);
		Assert.DoesNotContain("StarLit", screens[0]);
		Assert.Equal(HostRun.Hud(screens[0], "Coins") - 20, HostRun.Hud(screens[1], "Coins"));
		Assert.Contains(@"label TimerLabel ""59s""", screens[1]);
		Assert.Contains("button CollectButton", screens[2]);
		// Collected: the visit's 3 XP; the dialog closes.
		Assert.Equal(HostRun.Hud(screens[2], "Xp") + 3, HostRun.Hud(screens[3], "Xp"));
		Assert.DoesNotContain("dialog AttractionDialog", screens[3]);
		// One visit reaches mastery level 1: one star lit.
		Assert.Contains("sprite StarLit0 star_lit", screens[4]);
		Assert.DoesNotContain("StarLit1", screens[4]);
		// The second visit, rushed for premium currency, is collected by a tap on the attraction under its pick.
		Assert.Equal(HostRun.Hud(screens[5], "HC") - 1, HostRun.Hud(screens[6], "HC"));
		Assert.Contains("pick Pick_CollectAttractionPeep over Attraction_Zoo", screens[7]);
		Assert.Equal(HostRun.Hud(screens[7], "Xp") + 3, HostRun.Hud(screens[8], "Xp"));
		Assert.DoesNotContain("Pick_CollectAttractionPeep", screens[8]);

		// Level 0's deck gave Pro_Chef, level 1's Pro_Mechanic; the tracker counted both visits.
		JsonElement components = SavedCity.Read(data).GetProperty("Components");
		JsonElement specialists = components.GetProperty("Inventory_Specialists").GetProperty("items");
		Assert.Equal(1, specialists.GetProperty("Pro_Chef").GetInt32());
		Assert.Equal(1, specialists.GetProperty("Pro_Mechanic").GetInt32());
		Assert.Equal(2, components.GetProperty("entity/16/MasteryTracker").GetProperty("MTc").GetInt32());
	}

	[Fact]
	public void ALootDeckDealsEachDropInItsShareBeforeItIsShuffledAgainAndKeepsItsPlaceAcrossARestart()
	{
		string data = HostRun.NewDataFolder();
		ProtoDropTable table = new ProtoDropTable
		{
			id = "Drops_Deck",
			dropItems = new[] { new ProtoDropItem { dropRate = 3 }, new ProtoDropItem { dropRate = 1 } },
		};
		int[] dealt = new int[2];
		using (InProcessGame game = new InProcessGame(data))
		{
			for (int i = 0; i < 60; i++)
			{
				dealt[DropTableExtensions.GetNextCard(table, 2)]++;
			}
		}
		using (InProcessGame game = new InProcessGame(data))
		{
			for (int i = 0; i < 40; i++)
			{
				dealt[DropTableExtensions.GetNextCard(table, 2)]++;
			}
		}
		// One deck of 100 cards: 75 of the first drop, 25 of the second, dealt across the save and reload.
		Assert.Equal(new[] { 75, 25 }, dealt);
	}
}
