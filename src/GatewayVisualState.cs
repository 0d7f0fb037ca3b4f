/// <summary>
/// What the gateway building shows.
/// </summary>
public enum GatewayVisualState
{
	UNINITIALIZED,
	LOCKED,
	TIMER_IN_PROGRESS,
	WAIT_FOR_TAP,
	UNLOCKED
}
