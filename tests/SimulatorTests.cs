/*
 * Starts the game on a saved test city and runs the automator's QA_LongDay test with building
 * upgrades off. Once the simulation stops, it checks that the session logs show specialist counts,
 * harvests and purchases.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SimulatorTests
{
	[Fact]
	public void TheAutomatorPlaysALongDayOfTheCityAndItsStatsShowHarvestsOrdersAndBuilds()
	{
		using (InProcessGame game = new InProcessGame(SavedCity.FromTestBlob("ProjectsCity.txt")))
		{
			CitySimulationManager simulator = CitySimulationManager.Instance;
			simulator.upgradeBuildings = false;
			simulator.testAutomator.RunTest("QA_LongDay");
			// The i == 0 term makes the first ten-second wait happen even if simulation has not
			// started yet. The cap is 120 waits, or 1200 seconds.
			for (int i = 0; i < 120 && (simulator.IsSimulating || i == 0); i++)
			{
				game.Run("wait 10");
			}

			Assert.False(simulator.IsSimulating);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(CitySimulationSessionManager.Instance.CurrentSimulationTimeSpan.Days >= 1);
			List<CityLogMessage> sessions = CityLoggingManager.Instance.GetLogs(100, new List<LogType> { LogType.Log }, "CitySimulation session");
			Assert.True(sessions.Count >= 3);
			// Harvests, production orders and buildings bought from the market, which the simulator opens to read.
			string all = string.Join("\n", sessions.ConvertAll(s => s.Message));
			Assert.Matches(@"CitySimulation session \d+: .*CraftSpecialists=\d+", sessions[0].Message);
			Assert.True(Regex.IsMatch(all, @" Harvest\w+=\d+"), all);
			Assert.True(Regex.IsMatch(all, @" Buy\w+=\d+"), all);
			Assert.DoesNotContain("dialog MarketDialog", game.Screen());
		}
	}
}
