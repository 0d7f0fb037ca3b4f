// The first tutorial sequence of a new player's city, played from the host: a forced flow (only the tutorial's own
// dialogs take taps), the welcome card with the arrow over the house, then the card that names the city.
using System.Collections.Generic;
using System.Text.Json;
using Xunit;

public class TutorialTests
{
	[Fact]
	public void ANewCityRunsItsFirstSequenceToItsCompletionFlagWhichIsSaved()
	{
		string data = HostRun.NewPlayerFolder();
		List<string> left = HostRun.Start(data, "wait 3", "screen", "tap MarketButton", "wait 1", "screen", "quit").Screens();
		// The welcome card, and the arrow over the house with its text; the HUD takes no taps meanwhile.
		Assert.Contains(@"label TitleLabel ""FTUE_Welcome_Title""", left[0]);
		Assert.Contains("sprite Arrow tutorial_arrow", left[0]);
		Assert.Contains(@"label TextLabel ""FTUE_TapHouse""", left[0]);
		Assert.Contains("button MarketButton (disabled)", left[0]);
		Assert.DoesNotContain("dialog MarketDialog", left[1]);

		// Left halfway, the tutorial starts over; the tap on the card brings the next one, which asks for the
		// city's name, and the HUD is back. Naming the city closes it.
		HostRun run = HostRun.Start(data,
			"wait 3", "screen",
			"tap CloseButton", "wait 1", "screen",
			"type Input Springfield", "tap NameOkButton", "wait 1", "screen",
			"quit");
		List<string> screens = run.Screens();
		Assert.Contains(@"label TitleLabel ""FTUE_Welcome_Title""", screens[0]);
		Assert.Contains("button NameOkButton", screens[1]);
		Assert.Contains("button MarketButton at", screens[1]);
		Assert.DoesNotContain("dialog PeepDialog", screens[2]);

		JsonElement components = SavedCity.Read(data).GetProperty("Components");
		Assert.Equal(1, components.GetProperty("Inventory_Flags").GetProperty("items").GetProperty("FTUEComplete").GetInt32());
		Assert.Equal(1, components.GetProperty("SVSequenceManager").GetProperty("c").GetProperty("FTUE_Intro").GetInt32());
		Assert.Equal("Springfield", components.GetProperty("PlayerManager").GetProperty("cityName").GetString());

		// The next start loads the city past its tutorial: no card, and the HUD takes taps.
		List<string> next = HostRun.Start(data, "wait 3", "screen", "tap MarketButton", "wait 1", "screen", "quit").Screens();
		Assert.DoesNotContain("dialog PeepDialog", next[0]);
		Assert.DoesNotContain("tutorial_arrow", next[0]);
		Assert.Contains("dialog MarketDialog", next[1]);
	}
}
