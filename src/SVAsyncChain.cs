/// Class to enqueue a bunch of actions into a queue
/// Then calling BeginProgressReporting followed by a sequence of Next()
/// will call progress event and keep calling the actions.
/// This goes along with Asynchronously loading assets in order to report progress.
using System;
using System.Collections;
using System.Collections.Generic;

public class SVAsyncChain
{
	public struct ProgressInfo
	{
		public int StepsComplete;
		public int StepsTotal;
		public int Percent;
	}
	
	/// Number of steps in the chain which have been completed
	public int Done { get; protected set; }
	
	/// total number of steps in the chain
	public int Total { get; protected set; }
	
	private Queue<System.Action> actions = new Queue<System.Action>();
	private System.Action<ProgressInfo> percentCompleteCallback;
	
	public void Enqueue(System.Action action)
	{
		this.actions.Enqueue(action);
	}
	
	public void BeginProgressReporting(System.Action<ProgressInfo> percentCompleteCallback)
	{
		this.percentCompleteCallback = percentCompleteCallback;
		// Total is fixed here, so actions enqueued later are still run but make Done exceed Total.
		this.Total = actions.Count;
		this.Done = 0;
	}
	
	public void Next()
	{
		// Done is counted before the step runs, so the report means "about to run step Done of
		// Total"; the first Next() with three steps reports 1 of 3, 33%.
		Done += 1;
		if(percentCompleteCallback != null)
		{
			ProgressInfo progress;
			progress.StepsComplete = Done;
			progress.StepsTotal = Total;
			// Integer percent rounds down, e.g. 2 of 3 gives 66; an empty chain reports 100
			// instead of dividing by zero.
			progress.Percent = Total > 0 ? (100 * Done) / Total : 100;
			percentCompleteCallback(progress);
		}
		
		if(actions.Count > 0)
		{
			// Each step should call Next() again when finished, or the chain stops.
			actions.Dequeue()();
		}
	}
}
