// The message of the day: the live service's autopop list names the card; once the first-time tutorial is done
// (its flag), the card opens after the city loads, once. The patch notes card opens while their text is one the
// player has not seen. The rate card opens until the player rates the game or refuses; the starter pack card opens
// its pack with the store's price. An oops notice the service holds for a level-5 player opens after load and grants its gift.
using System.Collections.Generic;
using System.IO;
using Xunit;

public class MotdTests
{
	[Fact]
	public void TheListedCardOpensAfterLoadOnceTheTutorialIsDone()
	{
		string data = HostRun.NewPlayerFolder();
		Directory.CreateDirectory(Path.Combine(data, "Services", "ClientProperty"));
		File.WriteAllText(Path.Combine(data, "Services", "ClientProperty", "values.json"), "{\"MotdAutopopList\": \"Motd_Welcome\"}");
		// Not before the tutorial is done (the new city's first sequence, tapped through).
		HostRun first = HostRun.Start(data, "wait 3", "screen", "tap CloseButton", "wait 1", "quit");
		Assert.DoesNotContain("dialog MotdDialog", first.Output);

		HostRun run = HostRun.Start(data, "wait 2", "screen", "tap CloseButton", "wait 1", "screen", "quit");
		HostRun next = HostRun.Start(data, "wait 2", "screen", "quit");
		Assert.Contains("dialog MotdDialog", run.Output);
		Assert.Contains(@"label TitleLabel ""Motd_Welcome_Title""", run.Output);
		Assert.Contains(@"label BodyLabel ""Motd_Welcome_Body""", run.Output);
		// Shown once: closed, and not again on the next load.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.Output, "dialog MotdDialog"));
		Assert.DoesNotContain("dialog MotdDialog", next.Output);
	}

	[Fact]
	public void PatchNotesNotSeenYetShowOnce()
	{
		string data = HostRun.NewDataFolder();
		Directory.CreateDirectory(Path.Combine(data, "Services", "ClientProperty"));
		File.WriteAllText(Path.Combine(data, "Services", "ClientProperty", "values.json"), "{\"MotdAutopopList\": \"Motd_PatchNotes\"}");
		HostRun run = HostRun.Start(data, "wait 2", "screen", "tap CloseButton", "wait 1", "screen", "quit");
		HostRun next = HostRun.Start(data, "wait 2", "screen", "quit");
		System.Collections.Generic.List<string> screens = run.Screens();
		Assert.Contains("dialog PatchNotesDialog", screens[0]);
		Assert.Contains(@"label BodyLabel ""Body""", screens[0]);
		Assert.DoesNotContain("PatchNotesDialog", screens[1]);
		Assert.DoesNotContain("PatchNotesDialog", next.Output);
		Assert.DoesNotContain("[Error]", run.Log + next.Log);
	}

	private const string StorePage = "https://play.google.com/store/apps/details?id=com.wellezo.cityville";

	// A city past its tutorial whose runtime variables list the card (and give the store page the rate card opens).
	private static string CityListing(string card)
	{
		string data = HostRun.NewDataFolder();
		Directory.CreateDirectory(Path.Combine(data, "Services", "ClientProperty"));
		File.WriteAllText(Path.Combine(data, "Services", "ClientProperty", "values.json"),
			"{\"MotdAutopopList\": \"" + card + "\", \"RateUsURLAndroid\": \"" + StorePage + "\"}");
		return data;
	}

	[Fact]
	public void TheRateCardRemindsLaterAndStaysAwayOnceRatedOrRefused()
	{
		string data = CityListing("Motd_RateGame");
		HostRun run = HostRun.Start(data, "wait 2", "screen", "tap RemindMeLaterButton", "wait 2", "screen",
			"tap MotdHudIcon", "wait 1", "tap RateGameButton", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains(@"label TitleLabel ""Motd_RateGame_Title""", screens[0]);
		// Reminded later: closed, its icon on the HUD opens it again; rated: the store page opens, the icon goes.
		Assert.DoesNotContain("dialog MotdDialog", screens[1]);
		Assert.Contains("button MotdHudIcon", screens[1]);
		Assert.DoesNotContain("dialog MotdDialog", screens[2]);
		Assert.DoesNotContain("MotdHudIcon", screens[2]);
		Assert.Contains("OpenURL " + StorePage, run.Log);
		Assert.DoesNotContain("dialog MotdDialog", HostRun.Start(data, "wait 2", "screen", "quit").Output);

		// Refused, on a second city: not again after a restart.
		data = CityListing("Motd_RateGame");
		HostRun.Start(data, "wait 2", "tap NeverAskAgainButton", "wait 1", "quit");
		Assert.DoesNotContain("dialog MotdDialog", HostRun.Start(data, "wait 2", "screen", "quit").Output);
	}

	[Fact]
	public void TheStarterPackCardShowsItsPackAndATapCountsAndBuysNothing()
	{
		string data = CityListing("Motd_StarterPack");
		HostRun run = HostRun.Start(data, "wait 2", "screen", "tap IAPCard(Clone)", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("dialog StarterPackDialog", screens[0]);
		Assert.Contains(@"label GrantedItemAmount ""200""", screens[0]);
		Assert.Contains(@"label NormalPrice ""$1.99""", screens[0]);
		Assert.Contains("\"counter\":\"dialog\",\"value\":1,\"kingdom\":\"click\",\"phylum\":\"starter_pack\",\"class\":\"purchase\"",
			File.ReadAllText(Path.Combine(data, "Services", "Track", "events.jsonl")));
		// No purchase is started: the payments service has no order of the player's, and the cash stays.
		Assert.Empty(Directory.GetDirectories(Path.Combine(data, "Services", "Payments")));
		Assert.Equal(HostRun.Hud(screens[0], "HC"), HostRun.Hud(screens[1], "HC"));
	}
}

public class OopsTests
{
	[Fact]
	public void AnOopsNoticeForALevel5PlayerOpensAfterLoadAndGrantsItsGiftOnce()
	{
		string data = SavedCity.FromTestBlob("TimedProjectCity.txt");
		Directory.CreateDirectory(Path.Combine(data, "Services", "Oops"));
		File.WriteAllText(Path.Combine(data, "Services", "Oops", "notices.json"), @"[{""id"": ""outage1"", ""title"": {""en_US"": ""Sorry!""},
			""body"": {""en_US"": ""We were down.""}, ""button"": {""en_US"": ""Thanks""}, ""currency"": ""HC"", ""amount"": 10}]");
		HostRun run = HostRun.Start(data, "wait 4", "screen", "tap OkButton", "wait 1", "screen", "quit");
		HostRun next = HostRun.Start(data, "wait 4", "screen", "quit");
		System.Collections.Generic.List<string> screens = run.Screens();
		Assert.Contains("dialog OopsDialog", screens[0]);
		Assert.Contains(@"label TitleLabel ""Sorry!""", screens[0]);
		Assert.Contains(@"label RewardAmount ""10""", screens[0]);
		Assert.DoesNotContain("OopsDialog", screens[1]);
		Assert.Equal(HostRun.Hud(screens[0], "HC") + 10, HostRun.Hud(screens[1], "HC"));
		Assert.DoesNotContain("OopsDialog", next.Output);
		Assert.Equal(HostRun.Hud(screens[1], "HC"), HostRun.Hud(next.Screens()[0], "HC"));
		Assert.DoesNotContain("[Error]", run.Log + next.Log);
	}
}
