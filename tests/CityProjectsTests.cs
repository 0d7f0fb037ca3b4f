// City projects (in the test process): the spawn check runs every second, and the bus stop's drainer projects wait
// out their cooldown between searches instead of being searched for on every check. In a level-4 city that owns a
// specialist house (src/Resources/TestBlobs/ProjectsCity.txt) normal projects spawn at its two houses, one is started
// with its specialist cost and another is dismissed.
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
		string data = CityFromTestBlob("ProjectsCity.txt");
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 15");
			CityProjectsManager manager = CityProjectsManager.Instance;
			List<CityProject> projects = manager.GetActiveNormalProjects();
			Assert.Equal(2, projects.Count);
			Assert.NotEqual(projects[0].Costs[0].item, projects[1].Costs[0].item);
			Assert.NotEqual(projects[0].TargetBuilding, projects[1].TargetBuilding);

			CityProject started = projects[0];
			string pro = started.Costs[0].item;
			int held = InventoryHelper.GetItemCount(pro);
			manager.SimulatorPayForAndStartCityProject(started);
			Assert.Equal(CityProject.CityProjectState.InProgress, started.State);
			Assert.Equal(held - started.Costs[0].amount, InventoryHelper.GetItemCount(pro));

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

	// A new data folder whose saved city is the test blob (src/Resources/TestBlobs), loaded by the game's own hook.
	private static string CityFromTestBlob(string blob)
	{
		string data = HostRun.NewDataFolder();
		Program.Boot(data);
		try
		{
			string output = null;
			CityDebugHooks.Instance.StartCoroutine(CityDebugHooks.LoadTestBlob(blob, s => output = s));
			Assert.Equal("true\n", output);
		}
		finally
		{
			EngineLoop.Reset();
		}
		return data;
	}
}
