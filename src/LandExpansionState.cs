/// <summary>
/// Progress of one land expansion plot: whether it is being expanded (with its start and finish
/// times in Unix seconds), whether it is complete, and whether it started out unlocked.
/// </summary>
public class LandExpansionState
{
	public bool Working;
	public bool Complete;
	public bool StartsUnlocked;
	public long StartTime;
	public long FinishTime;
}
