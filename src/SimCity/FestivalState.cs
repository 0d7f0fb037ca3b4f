namespace SimCity
{
	/// <summary>
	/// States a festival moves through; orders use the smaller FestivalOrderState.
	/// </summary>
	public enum FestivalState
	{
		Ruined,
		Rebuilding,
		Waiting,
		Idle,
		Active,
		Complete,
		Cooldown,
	}

	public enum FestivalOrderState
	{
		Idle,
		Active,
		Complete,
		// An order nobody has been asked to help with yet.
		Unfulfilled = Idle,
	}
}
