using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Simplified version of <see cref="SVSingleton<T>"/>, this class provides a far easier way to have multiple instances of a monobehavior, and define which one is the current.  
/// <para>by "Current", this means it will maintain a list of instances, which can be traversed through.  The most recent instance to be activated is then the "Current", 
/// and if the "Current" instance is destroyed, then the instance which preceeds it becomes the "Current"</para>
/// </summary>
public class SVSingleCurrent<T> where T : MonoBehaviour {
	/// <summary>
	/// Index 0 is Current; when it is removed, the next entry takes over.
	/// </summary>
	private static List<T> _currentInstances;
	/// <summary>
	/// Raised on every SetCurrent, even when the instance was already Current.
	/// </summary>
	public static List<System.Action> _eventsToRaiseOnCurrentChanged;

	
	/// <summary>
	/// Returns the "Current" Instance
	/// </summary>
	public static T Current {
		get {
			// Yields null before any registration and once every instance has left.
			if(_currentInstances != null && _currentInstances.Count > 0) {
				return _currentInstances[0];
			}
			else return default(T);
		}
	}
	
	#region New System
	/// <summary>
	/// Call this in OnEnable() of a MonoBehaviour that you're wishing to use this design pattern with.
	/// </summary>
	public static void OnEnable (T instance, System.Action eventToRaise = null) {
		if(eventToRaise != null) {
			if(_eventsToRaiseOnCurrentChanged == null) _eventsToRaiseOnCurrentChanged = new List<System.Action>();
			// A handler added twice still runs once per change.
			if(!_eventsToRaiseOnCurrentChanged.Contains(eventToRaise)) _eventsToRaiseOnCurrentChanged.Add(eventToRaise);
		}

		SetCurrent(instance);
	}

	/// <summary>
	/// Call this in OnDisable()
	/// </summary>
	public static void OnDisable (T instance) {
		DeregisterController(instance);
	}

	/// <summary>
	/// Call this in Start()
	/// </summary>
	public static void OnStart(T instance) {
		// Unity runs OnEnable before Start, so an instance that used OnEnable is already listed
		// and this adds nothing.
		if(Current == null) {
			SetCurrent(instance);
		}
		else {
			// Joins at the end, so it becomes Current only after all earlier entries leave.
			RegisterController(instance);
		}
	}

	/// <summary>
	/// Call this in OnDestroy()
	/// </summary>
	public static void OnDestroy (T instance, System.Action unsubscribeEventToRaise = null) {
		// Removal raises no change events, even when Current is removed.
		DeregisterController(instance);

		if(unsubscribeEventToRaise != null) {
			if(_eventsToRaiseOnCurrentChanged != null && _eventsToRaiseOnCurrentChanged.Contains(unsubscribeEventToRaise)) {
				_eventsToRaiseOnCurrentChanged.Remove(unsubscribeEventToRaise);
			}
		}
	}
	#endregion
	
	#region static functions
	private static void RegisterController(T instance) {
		if(_currentInstances == null) {
			_currentInstances = new List<T>();
		}

		if(!_currentInstances.Contains(instance)) {
			_currentInstances.Add(instance);
		}
	}

	private static void DeregisterController(T instance) {
		if(_currentInstances != null) {
			if(_currentInstances.Contains(instance)) {
				_currentInstances.Remove(instance);
			}
		}
	}

	private static void SetCurrent(T instance) {
		// Removing first keeps a single entry per instance when it moves to the front.
		DeregisterController(instance);
		if(_currentInstances == null) _currentInstances = new List<T>();
		_currentInstances.Insert(0, instance);

		if(_eventsToRaiseOnCurrentChanged != null) {
			// Handlers must not subscribe or unsubscribe here, as changing the list during the
			// loop throws.
			foreach(System.Action a in _eventsToRaiseOnCurrentChanged) {
				a.Invoke();
			}
		}
	}
	#endregion
}
