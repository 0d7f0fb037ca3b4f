// Item tooltips, from the host: a tap on a production order's cost icon and on a goal task's icon opens a tooltip with the
// item's title and text.
using System.Collections.Generic;
using Xunit;

public class TooltipTests
{
	[Fact]
	public void ATapOnAProductionCostOrAGoalTaskShowsThatItemsTooltip()
	{
		HostRun run = HostRun.Start(SavedCity.FromTestBlob("ParkCity.txt"), "wait 1",
			// The small goods order's coin cost (its icon sits at the option's lower left), without ordering.
			"tap Factory_L1", "wait 1", "tap 230 390", "wait 1", "screen", "tap CloseButton", "wait 1",
			// The first goal's task, two houses: where to find one.
			"tap GoalsButton", "wait 2", "tap CloseButton", "wait 1", "tap GoalsButton", "wait 1", "tap 510 380", "wait 1", "screen", "quit");
		List<string> screens = run.Screens();

		Assert.Contains(@"label Title ""Coins""", screens[0]);
		Assert.Contains(@"label Text ""Collect them from businesses and houses""", screens[0]);
		Assert.Contains(@"label CoinsAmount ""500""", screens[0]);
		Assert.Contains(@"label Title ""House_name""", screens[1]);
		Assert.Contains(@"label Text ""Find it in the market's Category_Name_residential_short tab""", screens[1]);
	}
}
