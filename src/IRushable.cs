/// <summary>
/// Something whose remaining time can be skipped by paying: CanRush says whether that is possible
/// now, TimeLeft and TotalTime give seconds, Rush finishes it.
/// </summary>
public interface IRushable
{
	bool CanRush();

	int TimeLeft();

	int TotalTime();

	void Rush();
}
