/// <summary>
/// When an area-of-effect bonus applies. Read from the game data as a number.
/// </summary>
public enum AreaOfEffectActivationType
{
	ALWAYS = 0
}
