/// <summary>
/// The game's sounds play through SVSoundManager, which also plays what SVEngineNotifications.Sound
/// and Sound3D ask for; it is made on first use.
/// </summary>
public static class GameSounds
{
	/// <summary>
	/// Brings the sound manager up at startup, so that sound notifications sent before anything
	/// plays a sound directly are heard, with the player's mute settings applied.
	/// </summary>
	public static void AddGameSounds()
	{
		SVSoundManager.Instance.UpdateSoundsEnabled();
	}
}
