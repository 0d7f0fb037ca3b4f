// City projects (in the test process): the spawn check runs every second, and the bus stop's drainer projects wait
// out their cooldown between searches instead of being searched for on every check.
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
}
