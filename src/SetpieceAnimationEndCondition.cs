/// <summary>
/// What ends a setpiece animation. Read from the game data as a number.
/// </summary>
public enum SetpieceAnimationEndCondition
{
	DURATION = 0,
	PLAY_THROUGH = 1,
	VEHICLE_ARRIVED = 2,
	PEEP_INTERACTIONS_ENDED = 3
}
