using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches the board between the player's own city and a friend's city (visit mode). The state
/// is static, so any part of the game can ask whether it runs in visit mode; the switch itself
/// goes through the one instance.
/// VisitModeChanging is raised while the old city is still on the board, VisitModeChanged once the
/// new one is in place; both carry the mode being entered. Saving is paused from leaving home
/// until home is back. The cities are loaded through CityLoader: by default a friend's city is the
/// user blob that friend's cloud sync stored, given to the game's components as their own; home is
/// the local user blob, saved on leaving. Queued "i*" transactions replay the visit at home.
/// </summary>
public class SVVisitModeManager : MonoBehaviour
{
	public static event Action<bool> VisitModeChanging;
	public static event Action<bool> VisitModeChanged;
	/// <summary>
	/// Raised when the visited friend has no saved city to show; the visit is then abandoned.
	/// </summary>
	public static event Action FriendVisitFoundNoBlob;

	public static SVVisitModeManager Instance { get; private set; }

	/// <summary>
	/// True while the board shows a friend's city.
	/// </summary>
	public static bool VisitMode { get; private set; }

	/// <summary>
	/// True from the start of a switch until the new city is on the board.
	/// </summary>
	public static bool VisitModeLoading { get; private set; }

	/// <summary>
	/// The visited player's id; null at home.
	/// </summary>
	public static string VisitModePlayerId { get; private set; }

	/// <summary>
	/// Whether the visited player is a new neighbor.
	/// </summary>
	public static bool VisitModePlayerIsNew { get; private set; }

	/// <summary>
	/// Loads the saved city of the given player onto the board and calls back with true, or
	/// with false when that player has nothing saved. Null means no friend city can be loaded.
	/// The home city is reloaded through the same path with the local player's id.
	/// </summary>
	public static Action<string, Action<bool>> CityLoader = LoadSavedCity;

	private const string kCityBlobType = "v3";

	// Held from leaving home until home is back on the board: the player's city is not on the
	// board meanwhile, so nothing may be saved over it.
	private IDisposable _savePause;

	// Friends whose city came on the board since leaving home: each visit counts once home is back.
	private readonly List<string> _visited = new List<string>();

	void Awake()
	{
		Instance = this;
		// A board starts at home.
		VisitMode = false;
		VisitModeLoading = false;
		VisitModePlayerId = null;
		VisitModePlayerIsNew = false;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (_savePause != null)
		{
			_savePause.Dispose();
			_savePause = null;
		}
	}

	/// <summary>
	/// Visits the given friend's city, or returns home when friend is null. Ignored while a switch
	/// is under way, or when the request would not change anything.
	/// </summary>
	public void ChangeVisitMode(Friend friend)
	{
		if (VisitModeLoading)
		{
			return;
		}

		bool toVisit = friend != null;
		if (!toVisit && !VisitMode)
		{
			return;
		}
		if (toVisit && VisitMode && friend.PlayerID == VisitModePlayerId)
		{
			return;
		}

		VisitModeLoading = true;
		string playerId = toVisit ? friend.PlayerID : SVGameManager.PlayerIDString;

		if (toVisit && CityLoader == null)
		{
			VisitModeLoading = false;
			if (FriendVisitFoundNoBlob != null)
			{
				FriendVisitFoundNoBlob();
			}
			return;
		}

		if (toVisit && _savePause == null)
		{
			// Home as it is now is what comes back after the visit.
			SVGameManager.Instance.SaveImmediate();
			_savePause = SVGameManager.GetBlobSavePauseHandle();
		}

		if (VisitModeChanging != null)
		{
			VisitModeChanging(toVisit);
		}

		VisitMode = toVisit;
		VisitModePlayerId = toVisit ? friend.PlayerID : null;
		VisitModePlayerIsNew = toVisit && friend.IsNewPlayer;

		if (SVEntityChunkManager.Instance != null)
		{
			SVEntityChunkManager.Instance.UnloadAllEntities();
		}

		if (CityLoader != null)
		{
			CityLoader(playerId, loaded =>
			{
				if (!loaded && toVisit)
				{
					// Nothing to show: go back home the same way.
					VisitModeLoading = false;
					if (FriendVisitFoundNoBlob != null)
					{
						FriendVisitFoundNoBlob();
					}
					ChangeVisitMode(null);
					return;
				}
				if (toVisit)
				{
					_visited.Add(playerId);
				}
				FinishChange(toVisit);
			});
		}
		else
		{
			FinishChange(toVisit);
		}
	}

	/// <summary>
	/// The default CityLoader: the local player's stored blob, or the blob another player's cloud
	/// sync stored with the storage service; done is called once its entities are on the board.
	/// </summary>
	private static void LoadSavedCity(string playerId, Action<bool> done)
	{
		if (playerId == SVGameManager.PlayerIDString)
		{
			// Saved on leaving home, so there is one unless saving never started.
			WhenLoaded(done);
			if (!SVGameManager.Instance.LoadUserBlob())
			{
				SVEntityChunkManager.LoadAddedEntitiesComplete -= s_whenLoaded;
				Debug.LogError("SVVisitModeManager: no saved home city to return to");
				done(false);
			}
			return;
		}
		MobileStorageManager.Instance.GetBlob(kCityBlobType, playerId, delegate(List<string> playerIds, Dictionary<string, object> response)
		{
			string statusCode;
			string compressed = SVCloudSyncV3Utils.DecodeGetBlobResponse(response, kCityBlobType, playerId, out statusCode);
			SVBlobIO blob = new SVBlobIO(SVGameManager.kUserBlobName, true);
			if (compressed == null || statusCode == WellezoConstants.StorageStatusCodeFailure)
			{
				done(false);
				return;
			}
			WhenLoaded(done);
			if (!SVGameManager.Instance.LoadVisitedUserBlob(blob.Decompress(Convert.FromBase64String(compressed))))
			{
				SVEntityChunkManager.LoadAddedEntitiesComplete -= s_whenLoaded;
				done(false);
			}
		}, delegate(string error, string description)
		{
			Debug.LogError("SVVisitModeManager: the city of " + playerId + " cannot be read: " + error + " " + description);
			done(false);
		});
	}

	private static Action s_whenLoaded;

	private static void WhenLoaded(Action<bool> done)
	{
		s_whenLoaded = delegate
		{
			SVEntityChunkManager.LoadAddedEntitiesComplete -= s_whenLoaded;
			done(true);
		};
		SVEntityChunkManager.LoadAddedEntitiesComplete += s_whenLoaded;
	}

	private void FinishChange(bool toVisit)
	{
		VisitModeLoading = false;
		if (!toVisit && _savePause != null)
		{
			_savePause.Dispose();
			_savePause = null;
		}
		if (!toVisit && VisitState.Instance != null)
		{
			// Home is played again.
			SVGameStateManager.Instance.PopGameState(VisitState.Instance);
		}
		if (!toVisit)
		{
			// The visits really began; goal and guild tasks take no progress away from home.
			foreach (string visited in _visited)
			{
				NeighborVisitManager.RaiseVisitFriend(visited);
			}
			_visited.Clear();
		}
		if (VisitModeChanged != null)
		{
			VisitModeChanged(toVisit);
		}
	}
}
