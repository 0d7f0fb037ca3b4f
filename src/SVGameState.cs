using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One state of the game's state stack (play, placement, market, visit ...). A state owns an
/// ordered chain of gesture listeners: a gesture goes to each in turn until one handles it.
/// Setup runs once, before the state is first entered. Entering and leaving are announced through
/// the static StateEntered and StateExited events (sender is the state), carrying the HUD the
/// state shows. A persistent state stays on the stack when the stack goes back to its default.
/// </summary>
public class SVGameState : MonoBehaviour
{
	public class GameStateEventArgs : EventArgs
	{
		public GameObject hudPrefab;

		public GameStateEventArgs(GameObject hudPrefab)
		{
			this.hudPrefab = hudPrefab;
		}
	}

	public static event EventHandler<GameStateEventArgs> StateEntered;
	public static event EventHandler<GameStateEventArgs> StateExited;

	/// <summary>The HUD shown while this state is current.</summary>
	public GameObject hudPrefab;

	public bool isPersistent;

	private readonly List<IGestureListener> _listeners = new List<IGestureListener>();
	private bool _isSetup;

	public virtual void Setup()
	{
	}

	/// <summary>Runs Setup the first time the state is about to be entered.</summary>
	public void EnsureSetup()
	{
		if (!_isSetup)
		{
			_isSetup = true;
			Setup();
		}
	}

	public virtual void OnEnterState()
	{
		EventHandler<GameStateEventArgs> handler = StateEntered;
		if (handler != null)
		{
			handler(this, new GameStateEventArgs(hudPrefab));
		}
	}

	public virtual void OnExitState()
	{
		EventHandler<GameStateEventArgs> handler = StateExited;
		if (handler != null)
		{
			handler(this, new GameStateEventArgs(hudPrefab));
		}
	}

	/// <summary>Hands the gesture down the listener chain; true once a listener handled it.</summary>
	public virtual bool HandleGesture(SVGestureEvent gesture)
	{
		// A copy, so listeners may join or leave the chain while a gesture is handled.
		IGestureListener[] listeners = _listeners.ToArray();
		foreach (IGestureListener listener in listeners)
		{
			if (IsGone(listener))
			{
				continue;
			}
			if (listener.HandleGesture(gesture))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Adds a listener at the end of the chain (once; null is ignored).</summary>
	public void AddListener(IGestureListener listener)
	{
		if (IsGone(listener) || _listeners.Contains(listener))
		{
			return;
		}
		_listeners.Add(listener);
	}

	/// <summary>Puts a listener at the given place in the chain, moving it there if it is in already.</summary>
	public void InsertListener(IGestureListener listener, int index)
	{
		if (IsGone(listener))
		{
			return;
		}
		_listeners.Remove(listener);
		_listeners.Insert(Mathf.Clamp(index, 0, _listeners.Count), listener);
	}

	public void RemoveListener(IGestureListener listener)
	{
		if (listener != null)
		{
			_listeners.Remove(listener);
		}
	}

	private static bool IsGone(IGestureListener listener)
	{
		if (listener is UnityEngine.Object)
		{
			return (UnityEngine.Object)listener == null;
		}
		return listener == null;
	}
}
