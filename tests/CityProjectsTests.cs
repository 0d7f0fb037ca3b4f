// City projects (in the test process): the spawn check runs every second, and the bus stop's drainer projects wait
// out their cooldown between searches instead of being searched for on every check. In a level-4 city that owns a
// specialist house and a job board (src/Resources/TestBlobs/ProjectsCity.txt) normal projects spawn on its streets,
// one is started with its specialist costs and collected at the job board with its rewards, another is dismissed.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class CityProjectsTests
{
	[Fact]
	public void TheDrainerSearchWaitsOutItsCooldownAcrossSpawnChecks()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			game.Run("wait 3");
			long next = CityProjectsManager.Instance._nextDrainerSpawnTime;
			Assert.True(next >= SVTime.CurrentTime + 3000, "no cooldown after the first search");
			game.Run("wait 5");
			Assert.Equal(next, CityProjectsManager.Instance._nextDrainerSpawnTime);
		}
	}

	[Fact]
	public void ProjectsSpawnForTheCitysSpecialistsOneStartsWithItsCostAndOneIsDismissed()
	{
		string data = SavedCity.FromTestBlob("ProjectsCity.txt");
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 15");
			CityProjectsManager manager = CityProjectsManager.Instance;
			List<CityProject> projects = manager.GetActiveNormalProjects();
			Assert.Equal(2, projects.Count);

			// The city holds three of each specialist the house drops (Pro_Chef, Pro_Mechanic); starting takes the costs.
			CityProject started = projects[0];
			Assert.All(started.Costs, cost => Assert.StartsWith("Pro_", cost.item));
			manager.SimulatorPayForAndStartCityProject(started);
			Assert.Equal(CityProject.CityProjectState.InProgress, started.State);
			Assert.All(started.Costs, cost => Assert.Equal(3 - cost.amount, InventoryHelper.GetItemCount(cost.item)));

			CityProject dismissed = projects[1];
			manager.SimulatorDismissCityProject(dismissed);
			Assert.Equal(CityProject.CityProjectState.Dismissed, dismissed.State);
			Assert.True(dismissed.SecondsTilDismissed() > 0);

			// After the job board's cooldown the started project waits at the board; collecting it there grants its
			// rewards.
			game.Run("wait 65");
			Assert.Equal(CityProject.CityProjectState.CompleteConfirmation, started.State);
			Assert.Equal(1, JobBoardController.Instance.NumCompletedProjects);
			Dictionary<string, int> before = new Dictionary<string, int>();
			foreach (ProtoItemAmount reward in started.Rewards)
			{
				before[reward.item] = InventoryHelper.GetItemCount(reward.item);
			}
			Match pick = Regex.Match(game.Screen(), @"pick Pick_CityProjectCollect over JobBoard\n  sprite Background pick_bg at \((\d+),(\d+)\)");
			Assert.True(pick.Success, "no collect pick over the job board");
			game.Run("tap " + pick.Groups[1].Value + " " + pick.Groups[2].Value, "wait 1");
			Assert.Equal(CityProject.CityProjectState.Complete, started.State);
			Assert.NotEmpty(started.Rewards);
			foreach (ProtoItemAmount reward in started.Rewards)
			{
				Assert.Equal(before[reward.item] + reward.amount, InventoryHelper.GetItemCount(reward.item));
			}
		}
	}

}
