/// <summary>
/// Play's touch listener: taps on the city's entities go to the entity touch controller.
/// </summary>
public partial class PlayState
{
	partial void AddTouchListener()
	{
		AddListener(EntityTouchController.Instance);
	}
}
