// The bus stop's drainer projects, from the host. In a level-5 city with a bus stop and a stock of specialists
// (src/Resources/TestBlobs/BusStopCity.txt) a drainer project arrives at the stop, asking for part of the largest
// stack; the stop's dialog shows it, sending the specialists off starts it (the camera flies to the stop once, a
// flag keeps it from doing so again) and when it completes its coins are granted. Dismissed instead (after a
// confirmation), it leaves the stop empty.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

public class BusStopTests
{
	[Fact]
	public void ADrainerProjectAtTheBusStopIsSentOffAndPaysItsCoins()
	{
		string data = SavedCity.FromTestBlob("BusStopCity.txt");
		HostRun run = HostRun.Start(data, "wait 5", "screen", "tap BusStop", "wait 1", "screen", "tap SendButton", "wait 1", "screen", "wait 10", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("pick Pick_CityProjectDrainer over BusStop", screens[0]);

		string dialog = screens[1];
		Assert.Contains("dialog BusStopDialog", dialog);
		Assert.Contains(@"label SubTitleLabel ""A visitor is looking for a Pro_", dialog);
		Match cost = Regex.Match(dialog, @"label CostAmount ""(\d+)/(\d+)""");
		Assert.True(cost.Success, dialog);
		int reward = int.Parse(Regex.Match(dialog, @"label RewardAmount ""(\d+)""").Groups[1].Value);
		Assert.True(reward > 0);

		Assert.DoesNotContain("dialog BusStopDialog", screens[2]);
		Assert.Equal(500, HostRun.Hud(screens[2], "Coins"));
		Assert.Equal(500 + reward, HostRun.Hud(screens[3], "Coins"));
		Assert.DoesNotContain("Pick_CityProjectDrainer", screens[3]);

		JsonElement components = SavedCity.Read(data).GetProperty("Components");
		JsonElement specialists = components.GetProperty("Inventory_Specialists").GetProperty("items");
		Assert.Equal(9 - int.Parse(cost.Groups[2].Value), specialists.GetProperty("Pro_Chef").GetInt32() + specialists.GetProperty("Pro_Mechanic").GetInt32());
		Assert.Equal(1, components.GetProperty("Inventory_Flags").GetProperty("items").GetProperty("bus_camera_animation").GetInt32());
	}

	[Fact]
	public void ADismissedDrainerLeavesTheBusStopEmpty()
	{
		string data = SavedCity.FromTestBlob("BusStopCity.txt");
		List<string> screens = HostRun.Start(data, "wait 5", "tap BusStop", "wait 1", "screen", "tap DismissButton", "wait 1", "screen",
			"tap Button0", "wait 1", "screen", "tap BusStop", "wait 1", "screen", "quit").Screens();
		Assert.Contains("dialog BusStopDialog", screens[0]);
		Assert.Contains(@"label Title ""Drainer_DrainerRemoveConfirmation_Title""", screens[1]);
		Assert.Contains(@"label Button0Label ""Yes""", screens[1]);
		Assert.DoesNotContain("dialog", screens[2]);
		Assert.DoesNotContain("Pick_CityProjectDrainer", screens[2]);
		// With nothing waiting the stop only says so, on the screen.
		Assert.DoesNotContain("dialog BusStopDialog", screens[3]);
		Assert.Matches(@"label FlyOffText ""Drainer_Empty"" at \(\d{1,4},\d{1,3}\)", screens[3]);
	}
}
