/*
 * Tracks one goal task's progress toward a target count and reports progress and completion
 * through static events. The count comes from the task data or, when a count table applies to the
 * player's level, is drawn at random from that row's range and rounded up to two significant
 * digits. AddProgress advances and completes the task, while RestoreFromBlob sets saved state
 * without raising events.
 */
using UnityEngine;
using System;
using System.Linq;

public class GoalsTask
{
	/// <summary>
	/// Values compared with taskData.target. Earn, Train and Spend are prefixes and Item and
	/// Inventory suffixes of resource-update targets.
	/// </summary>
	public const string TARGET_ID = "Id";
	public const string TARGET_HOUSE = "House";
	public const string TARGET_DECORATION = "Decoration";
	public const string TARGET_BUSINESS = "Business";
	public const string TARGET_ITEM = "Item";
	public const string TARGET_INVENTORY = "Inventory";
	public const string TARGET_EARN = "Earn";
	public const string TARGET_TRAIN = "Train";
	public const string TARGET_SPEND = "Spend";

	/// <summary>
	/// When true, suppresses both static events and the parent goal notification.
	/// </summary>
	public bool DoNotNotify;

	public GoalObject parentGoal = null;
	public ProtoGoalTask taskData = null;

	public GoalsTask( GoalObject parentGoal, ProtoGoalTask protoTask )
	{
		this.parentGoal = parentGoal;
		this.taskData = protoTask;

		Progress = 0;

		Count = GetCountForPlayerLevel( protoTask );
	}

	public static event GoalTaskHandler GoalTaskFinished;
	public static event GoalTaskHandler GoalTaskProgress;

	/// <summary>
	/// GoalTaskFinished fires only for a completed task. The parent goal is notified in every call
	/// that is not suppressed.
	/// </summary>
	static void RaiseGoalTaskFinished ( GoalsTask task )
	{
		// prevent sending GoalTaskFinished notifications if this is just internal stuff
		if( task != null && task.DoNotNotify )
			return;
		if ( GoalTaskFinished != null && task.Completed )
		{
			GoalTaskFinished( task );
		}
		GoalObject.NotifyTaskFinished( task.parentGoal );
	}

	static void RaiseGoalTaskProgress( GoalsTask task )
	{
		// prevent sending GoalTaskProgress notifications if this is just internal stuff
		if( task != null && task.DoNotNotify )
			return;
		if ( GoalTaskProgress != null )
		{
			GoalTaskProgress( task );
		}
	}

	public bool Completed { get; private set; }
	public int Progress { get; private set; }
    public int Count { get; private set; }

	/// <summary>
	/// Random.Range excludes its integer maximum, so the +1 makes maxCount reachable. A draw of 123
	/// rounds to 130. Without a matching table, the fixed count is used unchanged.
	/// </summary>
	static int GetCountForPlayerLevel( ProtoGoalTask protoTask )
	{
		int goalTaskCount;

		ProtoCountTable myTable = GetCountRange( protoTask );
		if( myTable != null )
		{
			goalTaskCount = UnityEngine.Random.Range( myTable.minCount, myTable.maxCount + 1 );
			goalTaskCount = Mathf.Max( RoundTo( goalTaskCount ), 1 ); // never return less than 1
		}
		else
		{
			goalTaskCount = protoTask.count;
		}

		return goalTaskCount;
	}

	/// <summary>
	/// A positive N narrows the table range. With min 5 and max 20, N=3 gives 1 to 3, N=12 gives 5
	/// to 12, and N=25 leaves 5 to 20. A non-positive N logs an error and keeps the full range.
	/// Nothing changes when no table applies.
	/// </summary>
	public void AdjustCount( int N )
	{
		ProtoCountTable myTable = GetCountRange( taskData );

		if ( myTable != null )
		{

			int constrained_min = myTable.minCount;
			int constrained_max = myTable.maxCount;

			if( N > 0 )
			{
				if( N < constrained_min )
				{
					constrained_min = 1;
					constrained_max = N;
				}
				else if( N < constrained_max )
				{
					constrained_max = N;
				}
			}
			else
			{
				Debug.LogError( "constraint must be > 0" );
			}

			// now we have a constrained randomisation
			Count = UnityEngine.Random.Range( constrained_min, constrained_max + 1 );
			Count = Mathf.Max(RoundTo(Count), 1); // never return less than 1
		}
	}

	/// <summary>
	/// Sorting by level makes the last row at or below the player's level win. With rows at levels
	/// 1, 5 and 10 and player level 7, the result is the level-5 row. The result is null if no row
	/// qualifies.
	/// </summary>
	static ProtoCountTable GetCountRange( ProtoGoalTask protoTask )
	{
		int playerLevel = SVLevelManager.Instance.Level;

		ProtoCountTable returnTable = null;

		// check to see if count depends on level
		if( protoTask.countTable != null && protoTask.countTable.Length > 0 )
		{
			ProtoCountTable[] orderedTable = protoTask.countTable.OrderBy( x => x.playerLevel ).ToArray();
			foreach( ProtoCountTable table in orderedTable )
			{
				if( table.playerLevel <= playerLevel )
				{
					returnTable = table;
				}
				else
				{
					break; // no point keep going, player level not high enough
				}
			}
			if( returnTable != null )
			{
				return returnTable;
			}
		}

		return returnTable;
	}

	/// <summary>
	/// Rounds the absolute value up to the given number of significant digits. For 1234,
	/// Floor(Log10) is 3 and places is -2, so Ceiling(12.34)×100 gives 1300.
	/// </summary>
	public static int RoundTo(int number, int digits=2)
	{	
		double k = System.Convert.ToDouble(Mathf.Abs(number));
		if (k == 0)
			return 0;
		int len = digits - 1 - System.Convert.ToInt32(System.Math.Floor(System.Math.Log10(k)));
		return System.Convert.ToInt32(RoundUp(k, len));
	}

	public static double RoundUp(double input, int places)
	{
		double multiplier = System.Math.Pow(10, System.Convert.ToDouble(places));
		return System.Math.Ceiling(input * multiplier) / multiplier;
	}

	/// <summary>
	/// Does nothing in visit mode. Bonus goals before tutorial completion accept progress only for
	/// history tasks. Once Completed is set, every later call is ignored.
	/// </summary>
	public void AddProgress( int toAdd )
	{
		// no progress while visiting a neighbor
		if( SVVisitModeManager.VisitMode )
			return;

		// all bonus goals have a history element, so don't allow for progress if the tutorial is still running
		if ( parentGoal != null && parentGoal.data.goalType == GoalType.Bonus && !GoalsManager.Instance.FTUEComplete() && !taskData.history )
		{
			return;
		}

		if( !Completed )
		{
			Progress += toAdd;

			// The finished event is raised before progress is clamped. With Count 10 and Progress
			// 8, adding 5 lets handlers see 13, and Progress then becomes 10.
			if( Progress >= Count )
			{
				// completed
				Completed = true;
				RaiseGoalTaskFinished( this );
				
				// clamp progress
				Progress = Count;
			}
			else if( Progress < 0 )
			{
				Progress = 0;
			}

			RaiseGoalTaskProgress( this );
		}

	}

	/// <summary>
	/// A saved count is used only for tasks that have a count table and only when it is positive.
	/// Completion is recomputed, and no events are raised.
	/// </summary>
	public void RestoreFromBlob( int progress, int count )
    {
		// no progress while visiting a neighbor
		if( SVVisitModeManager.VisitMode )
			return;

		this.Progress = progress;

        if (this.taskData.countTable != null && count > 0) // repeater tasks - restore random count
        {
            this.Count = count;
        }
        else // normal task, grab count from protofile
        {
            this.Count = this.taskData.count;
        }

        this.Completed = this.Progress >= this.Count; // update complete status
    }

	public override string ToString()
	{
		string returnValue = null;
		if ( Completed )
		{
			returnValue = string.Format( "[{0} | {1} : {2} | Completed]", taskData.taskType.ToString(), taskData.target, taskData.targetModifier );
		}
		else
		{
			returnValue = string.Format( "[{0} | {1} : {2} | Progress {3}]", taskData.taskType.ToString(), taskData.target, taskData.targetModifier, Progress.ToString() );
		}

		return returnValue;
	}

	public delegate void GoalTaskHandler( GoalsTask task );
}
