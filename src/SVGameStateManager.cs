using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stack of game states; the top one is current and gets the gestures. Pushing leaves the
/// current state and enters the new one; popping leaves the top and enters the one below again.
/// The manager's object carries the game's states, as the scene held them: play, the placement
/// states, market, visit, camera-only, forced quest flow and quitting.
/// </summary>
public class SVGameStateManager : MonoBehaviour
{
	private static SVGameStateManager _instance;

	/// <summary>The states the game scene held, by type name.</summary>
	private static readonly string[] kSceneStates =
	{
		"PlayState", "MarketPlacementState", "EditState", "VisitPlacementState", "StampablePlacementState",
		"MarketState", "VisitState", "CameraOnlyState", "ForcedQuestFlowState", "SVQuittingState"
	};

	private readonly List<SVGameState> _stack = new List<SVGameState>();

	public static SVGameStateManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = SceneSingleton.FindOrCreate<SVGameStateManager>("GameStates");
			}
			return _instance;
		}
	}

	private void Awake()
	{
		SceneSingleton.Claim(ref _instance, this);
		foreach (string stateName in kSceneStates)
		{
			AddState(stateName);
		}
	}

	private void OnDestroy()
	{
		SceneSingleton.Release(ref _instance, this);
	}

	/// <summary>
	/// Adds the named state, as the scene listed it, unless one exists already.
	/// </summary>
	private void AddState(string stateName)
	{
		System.Type stateType = typeof(SVGameState).Assembly.GetType(stateName);
		if (stateType == null || !typeof(SVGameState).IsAssignableFrom(stateType))
		{
			Debug.LogError("SVGameStateManager: no game state " + stateName);
			return;
		}
		if (FindObjectOfType(stateType) == null)
		{
			gameObject.AddComponent(stateType);
		}
	}

	/// <summary>The current state; null while the stack is empty.</summary>
	public SVGameState CurrentState()
	{
		_stack.RemoveAll(state => state == null);
		return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
	}

	/// <summary>Leaves the current state and enters the given one on top of it.</summary>
	public void PushGameState(SVGameState state)
	{
		if (state == null)
		{
			Debug.LogError("SVGameStateManager: cannot push a missing state");
			return;
		}
		SVGameState current = CurrentState();
		if (current == state)
		{
			return;
		}
		if (current != null)
		{
			current.OnExitState();
		}
		_stack.Remove(state);
		_stack.Add(state);
		state.EnsureSetup();
		state.OnEnterState();
	}

	/// <summary>Leaves the current state and enters the one below it again.</summary>
	public void PopGameState()
	{
		SVGameState current = CurrentState();
		if (current == null)
		{
			return;
		}
		_stack.RemoveAt(_stack.Count - 1);
		current.OnExitState();
		SVGameState below = CurrentState();
		if (below != null)
		{
			below.OnEnterState();
		}
	}

	/// <summary>Pops the given state: at once when it is current, else it just leaves the stack.</summary>
	public void PopGameState(SVGameState state)
	{
		RemoveStateFromStack(state);
	}

	/// <summary>
	/// Takes a state off the stack wherever it is; the current one is left properly and the one
	/// below entered. Returns the removed state, or null when it was not on the stack.
	/// </summary>
	public SVGameState RemoveStateFromStack(SVGameState state)
	{
		if (state == null || !_stack.Contains(state))
		{
			return null;
		}
		if (CurrentState() == state)
		{
			PopGameState();
		}
		else
		{
			_stack.Remove(state);
		}
		return state;
	}

	/// <summary>
	/// Goes back to play: every state but the persistent ones leaves the stack, and play is
	/// entered (below a persistent state that stays current).
	/// </summary>
	public void PushDefaultGameState()
	{
		PlayState play = PlayState.Instance;
		SVGameState current = CurrentState();
		if (current == play && _stack.Count == 1)
		{
			return;
		}
		if (current != null && !current.isPersistent)
		{
			current.OnExitState();
		}
		List<SVGameState> kept = _stack.FindAll(state => state != null && state.isPersistent && state != play);
		_stack.Clear();
		_stack.Add(play);
		_stack.AddRange(kept);
		play.EnsureSetup();
		if (kept.Count == 0)
		{
			play.OnEnterState();
		}
	}
}
