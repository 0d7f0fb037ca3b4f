// The settings dialog, from the host: opened with the HUD's settings button, toggled, then the game is quit and
// started again on the same data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts on a new data folder, so settings carry over only between runs that share one,
/// as the restarts here do.
/// </summary>
public class SettingsTests
{
	[Fact]
	public void SoundAndANotificationSwitchedOffStayOffAfterARestart()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 1", "screen", "tap SettingsButton", "wait 1", "screen",
			"tap SoundToggle", "tap AdvancedNotifsToggle", "wait 1", "screen", "tap NotificationToggle", "wait 1", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		// Three screens: the HUD, the opened dialog, and the dialog after the sound and
		// advanced-notifications taps; the NotificationToggle tap comes after the last screen, so
		// its effect shows only in the second run.
		Assert.Equal(3, screens.Count);
		Assert.Contains("dialog SettingsDialog", screens[1]);
		Assert.Contains("sprite SoundOn toggle_on", screens[1]);
		Assert.DoesNotContain("sprite SoundOff", screens[1]);
		// With advanced notifications opened, the dialog shows two notification toggles, both on.
		Assert.Equal(2, Regex.Matches(screens[2], "sprite NotifOn toggle_on").Count);

		HostRun again = HostRun.Start(data, "wait 1", "screen", "tap SettingsButton", "wait 1", "screen", "quit");
		string screen = again.Screens()[1];
		Assert.Contains("sprite SoundOff toggle_off", screen);
		Assert.DoesNotContain("sprite SoundOn", screen);
		Assert.Contains("sprite AdvancedNotifsOn toggle_on", screen);
		// One of the two is now off: the NotificationToggle tap just before quitting was saved.
		Assert.Single(Regex.Matches(screen, "sprite NotifOn toggle_on"));
	}

	[Fact]
	public void SpendConfirmationSwitchedOffInItsDialogStaysOffAfterARestartAndASpendGoesThroughUnconfirmed()
	{
		string data = HostRun.NewDataFolder();
		// The dialog is modal: a tap on the settings toggle under it does nothing.
		HostRun run = HostRun.Start(data, "wait 1", "tap SettingsButton", "wait 1", "tap SpendConfirmationToggle", "wait 1",
			"tap AdvancedNotifsToggle", "wait 1", "screen", "tap OffButton", "wait 1", "screen", "quit");
		List<string> screens = run.Screens();
		// This screen is taken after the tap on AdvancedNotifsToggle, which still reads off, so
		// that tap never reached the settings dialog.
		Assert.Contains("dialog SpendConfirmDialog", screens[0]);
		Assert.Contains("button OffButton", screens[0]);
		Assert.Contains("sprite AdvancedNotifsOff toggle_off", screens[0]);
		Assert.DoesNotContain("dialog SpendConfirmDialog", screens[1]);
		Assert.Contains("sprite SpendConfirmationOff toggle_off", screens[1]);

		// InProcessGame runs the game in this process, so the test can call HardCurrencyHelper
		// directly and count its callback.
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 1", "tap SettingsButton", "wait 1");
			Assert.Contains("sprite SpendConfirmationOff toggle_off", game.Screen());
			// A spend of 50 premium currency, which waits for the confirm dialog while confirmation is on, is made at
			// once (a new city holds 25, so the test adds some).
			HardCurrencyHelper.AddHC(100, "test");
			int hc = HardCurrencyHelper.GetHCCount();
			int spent = 0;
			// The callback counts completed spends; with confirmation off it has run exactly once
			// after a one-second wait, and no confirm dialog has opened.
			HardCurrencyHelper.TryRemoveHC(50, "test", () => spent++);
			game.Run("wait 1");
			Assert.Equal(1, spent);
			Assert.Equal(hc - 50, HardCurrencyHelper.GetHCCount());
			Assert.DoesNotContain("dialog HCConfirmDialog", game.Screen());
		}
	}

	[Fact]
	public void TheLanguagePickedInTheMenuBecomesTheLocaleAndStaysAfterARestart()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 1", "tap SettingsButton", "wait 1", "tap LanguageButton", "wait 1", "screen",
			"tap Language_fr_FR", "wait 3", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains(@"label LanguageName ""English""", screens[0]);
		// The language list shows each language by its own name, such as Français for fr_FR.
		Assert.Matches(@"sprite Language_fr_FR .*\n  label LanguageLabel ""Français""", screens[0]);
		// The pick closes the dialogs and the game reloads in the new locale.
		Assert.DoesNotContain("dialog SettingsDialog", screens[1]);
		Assert.Contains("hud HUD_Play", screens[1]);

		HostRun again = HostRun.Start(data, "wait 1", "tap SettingsButton", "wait 1", "screen", "quit");
		// The language name is searched in the whole run's output, not in one screen.
		Assert.Contains(@"label LanguageName ""Français""", again.Output);
	}

	[Fact]
	public void TheCommunityAndGamesLinksOpenTheirPagesAndCountTheTaps()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 1", "tap SettingsButton", "wait 1");
			string screen = game.Screen();
			Assert.Contains(@"label LinkLabel ""Community""", screen);
			Assert.Contains(@"label GameLabel ""More games""", screen);
			Assert.Contains(@"label GameSubText ""Try another of our games""", screen);
			game.Run("tap CommunityLink", "wait 1", "tap GamesLink", "wait 1");
			// EngineLoop.OpenedUrls holds the pages in the order they were opened, so this also
			// checks that the community link came first.
			Assert.Equal(new[] { "https://example.org/community", "https://example.org/games" }, EngineLoop.OpenedUrls);
		}
		// The tracking events are read from the data folder after the in-process game is disposed.
		string record = File.ReadAllText(Path.Combine(data, "Services", "Track", "events.jsonl"));
		Assert.Contains("\"counter\":\"settings\",\"value\":1,\"kingdom\":\"click\",\"phylum\":\"community\",\"class\":\"community\"}", record);
		Assert.Contains("\"counter\":\"settings\",\"value\":1,\"kingdom\":\"click\",\"phylum\":\"moregames\",\"class\":\"game\",\"family\":\"org.example.game\"}", record);
	}

	[Fact]
	public void BatterySaverKeepsTheWalkersWithinItsLevelAndTurnedOffBringsThemBack()
	{
		// Each use of this sequence flips battery saver, closes settings and waits 30 seconds
		// before any screen is taken.
		string[] toggle = { "tap SettingsButton", "wait 1", "tap BatterySaverToggle", "wait 1", "tap CloseButton", "wait 30" };
		List<string> commands = new List<string> { "wait 30" };
		// Phase 0 turns the saver on and phase 1 turns it off; each takes 12 screens 5 seconds
		// apart, so screens 0 to 11 come with the saver on and 12 to 23 after it is off.
		for (int phase = 0; phase < 2; phase++)
		{
			commands.AddRange(toggle);
			for (int i = 0; i < 12; i++)
			{
				commands.Add("wait 5");
				commands.Add("screen");
			}
		}
		commands.Add("quit");
		HostRun run = HostRun.Start(HostRun.NewDataFolder(), commands.ToArray());
		Assert.DoesNotContain("[Exception]", run.Log);
		// Walkers are the numbered peep clones but for the goal's peep, who stands under her pick.
		string goalPeep = Regex.Match(run.Output, @"pick GoalPick_\w+ over (\S+)").Groups[1].Value;
		// For each screen, counts world lines of numbered peep clones whose name differs from the
		// goal peep's.
		List<int> walkers = run.Screens().Select(screen => Regex.Matches(screen, @"^world (\S+\(Clone\)\d+) peep at", RegexOptions.Multiline)
			.Count(m => m.Groups[1].Value != goalPeep)).ToList();
		// "defcon1" allows one peep; the default level lets them come back.
		Assert.All(walkers.Take(12), count => Assert.True(count <= 1, string.Join(",", walkers)));
		// Only one of the last twelve screens needs two or more walkers for this to pass.
		Assert.Contains(walkers.Skip(12), count => count >= 2);
	}
}
