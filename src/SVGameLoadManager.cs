using UnityEngine.SceneManagement;

/// <summary>
/// Loads the game again from its start: the game scene is loaded anew, so every object of the
/// running game (its managers, board and user blob keeper) goes and the startup runs again,
/// reading the user blob as it then stands in the data folder. The two events tell the UI that
/// a load found the saved city needs downloadable content the device lacks, and that only an
/// app update can bring it.
/// </summary>
public static class SVGameLoadManager
{
	public static event System.Action DidBeginHandleMissingDLC;
	public static event System.Action MissingDLCRequiresAppUpdate;

	public static void Reload()
	{
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	public static void RaiseDidBeginHandleMissingDLC()
	{
		System.Action handler = DidBeginHandleMissingDLC;
		if (handler != null)
		{
			handler();
		}
	}

	public static void RaiseMissingDLCRequiresAppUpdate()
	{
		System.Action handler = MissingDLCRequiresAppUpdate;
		if (handler != null)
		{
			handler();
		}
	}
}
