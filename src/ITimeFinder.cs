/// <summary>
/// Gives a time for a sequence effect, rounded to whole seconds or exact.
/// </summary>
public interface ITimeFinder
{
	int GetTimeSeconds();

	float GetTimePrecise();
}
