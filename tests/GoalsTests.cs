// Goals on a new city (in the test process: the first goal's task is finished through the game's debug hook, as QA does,
// and the factory's order is started through the game's own call that its dialog makes).
using UnityEngine;
using Xunit;

public class GoalsTests
{
	[Fact]
	public void TheGoodsGoalAdvancesWhenGoodsAreOrderedAndItsRewardIsCollected()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			// The starting house counts toward Goal_BuildHouse (two houses) as soon as it starts.
			game.Run("wait 6");
			Assert.Equal(1, GoalsManager.Instance.GetActiveGoal("Goal_BuildHouse").tasks[0].Progress);
			Assert.Null(GoalsManager.Instance.GetActiveGoal("Goal_MakeGoods"));

			// Once its task is done it is collected: its reward is granted and the next goal of the chain starts.
			GoalsManager.Instance.Debug_FinishTasks("Goal_BuildHouse");
			game.Run("wait 1");
			Assert.Equal(10, InventoryHelper.GetItemCount("Xp"));
			GoalObject goal = GoalsManager.Instance.GetActiveGoal("Goal_MakeGoods");
			Assert.Equal(0, goal.tasks[0].Progress);

			ProductionBuilding factory = GameObject.Find("Factory_L1").GetComponent<ProductionBuilding>();
			ProductionOrderErrorType error;
			factory.StartProductionOrder(SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>("Order_Goods_Small"), out error);
			Assert.Equal(1, goal.tasks[0].Progress);
			// A goal without a peep is collected by itself once its tasks are done.
			game.Run("wait 1");
			Assert.True(GoalsManager.Instance.IsGoalComplete("Goal_MakeGoods"));
			Assert.Equal(20, InventoryHelper.GetItemCount("Xp"));
		}
	}
}
