using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SimulatorTests
{
	[Fact]
	public void TheAutomatorPlaysADayOfTheCityAndItsStatsShowTheActionsItTook()
	{
		using (InProcessGame game = new InProcessGame(SavedCity.FromTestBlob("ProjectsCity.txt")))
		{
			CitySimulationManager simulator = CitySimulationManager.Instance;
			simulator.upgradeBuildings = false;
			simulator.testAutomator.RunTest("QA_OneDay");
			for (int i = 0; i < 30 && (simulator.IsSimulating || i == 0); i++)
			{
				game.Run("wait 10");
			}

			Assert.False(simulator.IsSimulating);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(CitySimulationSessionManager.Instance.CurrentSimulationTimeSpan.Days >= 1);
			List<CityLogMessage> sessions = CityLoggingManager.Instance.GetLogs(100, new List<LogType> { LogType.Log }, "CitySimulation session");
			Assert.True(sessions.Count >= 3);
			Assert.Matches(@"CitySimulation session 1: .*CraftSpecialists=\d+", sessions[0].Message);
			Assert.Contains(sessions, s => s.Message.Contains("HarvestSpecialists="));
		}
	}
}
