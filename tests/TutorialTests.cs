// The first tutorial sequence of a new city (in the test process: the game data ships it switched off, setting
// FTUESequenceEnabled, so that the other tests' new cities start without it; and the city's name is typed).
using UnityEngine;
using Xunit;

public class TutorialTests
{
	[Fact]
	public void TheFirstSequenceRunsThroughItsDialogsToItsCompletionFlagWhichIsSaved()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			SVProtoDatabase.GetSetting("FTUESequenceEnabled").stringValue = "1";
			game.Run("wait 2");
			// The welcome card, and the arrow over the house with its text.
			string screen = game.Screen();
			Assert.Contains(@"label TitleLabel ""FTUE_Welcome_Title""", screen);
			Assert.Contains(@"label TextLabel ""FTUE_TapHouse""", screen);
			Assert.False(FlagsHelper.IsFlagSet("FTUEComplete"));

			// The next card waits for the player's tap on the first: it asks for the city's name, and the
			// sequence is done.
			game.Run("wait 2");
			Assert.Contains(@"label TitleLabel ""FTUE_Welcome_Title""", game.Screen());
			game.Run("tap CloseButton", "wait 1");
			Assert.Contains("button NameOkButton", game.Screen());
			Assert.True(FlagsHelper.IsFlagSet("FTUEComplete"));
			Object.FindObjectOfType<UIInput>().value = "Springfield";
			game.Run("tap NameOkButton", "wait 1");
			Assert.Equal("Springfield", PlayerManager.Instance.CityName);
			Assert.DoesNotContain("dialog PeepDialog", game.Screen());
		}

		Assert.Equal(1, SavedCity.Read(data).GetProperty("Components").GetProperty("SVSequenceManager").GetProperty("c").GetProperty("FTUE_Intro").GetInt32());
		using (InProcessGame game = new InProcessGame(data))
		{
			SVProtoDatabase.GetSetting("FTUESequenceEnabled").stringValue = "1";
			game.Run("wait 2");
			Assert.True(FlagsHelper.IsFlagSet("FTUEComplete"));
			Assert.Equal("Springfield", PlayerManager.Instance.CityName);
			Assert.DoesNotContain("dialog PeepDialog", game.Screen());
		}
	}
}
