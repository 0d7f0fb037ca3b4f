/// <summary>
/// Kind of goal. Read from the game data as a number.
/// </summary>
public enum GoalType
{
	Story = 0,
	Bonus = 1,
	Challenge = 2
}
