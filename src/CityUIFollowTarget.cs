/// <summary>
/// The city's UI follow target: keeps a UI element over a building or peep, as SVUIFollowTarget
/// does.
/// </summary>
public class CityUIFollowTarget : SVUIFollowTarget
{
}
