/*
 * Checks that the log console lists errors only once its error filter is on. It also checks that
 * tapping one entry shows that entry's message and calling code in the detail view.
 */
using System.Text.RegularExpressions;
using Xunit;

public class LogConsoleTests
{
	[Fact]
	public void TheLogConsoleListsTheSessionsErrorsAndShowsOneInDetail()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			// QA asks for test blobs that are not shipped: the game logs an error for each.
			CityDebugHooks.LoadTestBlob("NoSuchBlob").MoveNext();
			CityDebugHooks.LoadTestBlob("OtherMissingBlob").MoveNext();
			SVUIManager.Instance.OpenDialogByProtoId("CityLoggingDialog");
			game.Run("wait 1");
			Assert.DoesNotContain("Could not find file", game.Screen());

			game.Run("tap ErrorCheck", "wait 1");
			string screen = game.Screen();
			Assert.Contains("sprite ErrorCheckMark checkmark", screen);
			Assert.Contains(@"label Label ""Could not find file TestBlobs/NoSuchBlob""", screen);
			// The dump gives each label's position as `at (x,y)`, and those two numbers are tapped
			// next to open this entry.
			Match card = Regex.Match(screen, @"label Label ""Could not find file TestBlobs/OtherMissingBlob"" at \((\d+),(\d+)\)");
			Assert.True(card.Success, screen);

			game.Run("tap " + card.Groups[1].Value + " " + card.Groups[2].Value, "wait 1");
			screen = game.Screen();
			Assert.Matches(@"label DetailsHeader ""Timestamp .* Message *: Could not find file TestBlobs/OtherMissingBlob", screen);
			Assert.Matches(@"label DetailsLabel "".*CityDebugHooks\.LoadTestBlob", screen);
		}
	}
}
