using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the startup steps (SVInitializerCoroutine) that managers register in their Awake, each
/// once the steps it depends on are done. A dependency is a type: it is met when no step
/// registered by a component of that type is waiting or running (a type that registers no step
/// is met at once). Steps start on the first frame after they were registered, so that every
/// manager added in the same Awake has registered first. A step that throws is logged and counts
/// as done, so the steps waiting on it still run.
/// </summary>
public class SVStartupManager : MonoBehaviour
{
	private class Initializer
	{
		public SVInitializerCoroutine Coroutine;
		public Type Owner;
		public Type[] Dependencies;
		public bool Started;
		public bool Done;
	}

	private static SVStartupManager _instance;

	private readonly List<Initializer> _initializers = new List<Initializer>();

	/// <summary>
	/// Registers a startup step. dependencies holds the types (System.Type) whose steps must be
	/// done before this one starts; null for none.
	/// </summary>
	public static void AddInitializer(SVInitializerCoroutine initializer, object[] dependencies)
	{
		if (initializer == null)
		{
			return;
		}
		if (_instance == null)
		{
			_instance = new GameObject("SVStartupManager").AddComponent<SVStartupManager>();
		}

		List<Type> types = new List<Type>();
		if (dependencies != null)
		{
			foreach (object dependency in dependencies)
			{
				Type type = dependency as Type;
				if (type != null)
				{
					types.Add(type);
				}
				else if (dependency != null)
				{
					Debug.LogError("SVStartupManager: dependency " + dependency + " is not a type; ignored.");
				}
			}
		}

		Initializer entry = new Initializer();
		entry.Coroutine = initializer;
		entry.Owner = initializer.Target != null ? initializer.Target.GetType() : initializer.Method.DeclaringType;
		entry.Dependencies = types.ToArray();
		_instance._initializers.Add(entry);
	}

	private void Awake()
	{
		SceneSingleton.Claim(ref _instance, this);
	}

	private void OnDestroy()
	{
		SceneSingleton.Release(ref _instance, this);
	}

	private void Update()
	{
		// Steps started here may register others; those wait for the next frame.
		List<Initializer> ready = new List<Initializer>();
		foreach (Initializer entry in _initializers)
		{
			if (!entry.Started && DependenciesMet(entry))
			{
				ready.Add(entry);
			}
		}
		foreach (Initializer entry in ready)
		{
			entry.Started = true;
			StartCoroutine(Run(entry));
		}
		_initializers.RemoveAll(entry => entry.Done);
	}

	private bool DependenciesMet(Initializer entry)
	{
		foreach (Type dependency in entry.Dependencies)
		{
			foreach (Initializer other in _initializers)
			{
				if (other != entry && !other.Done && other.Owner != null && dependency.IsAssignableFrom(other.Owner))
				{
					return false;
				}
			}
		}
		return true;
	}

	private IEnumerator Run(Initializer entry)
	{
		IEnumerator routine = null;
		try
		{
			routine = entry.Coroutine();
		}
		catch (Exception e)
		{
			Debug.LogError("SVStartupManager: startup step of " + entry.Owner + " failed: " + e);
		}

		while (routine != null)
		{
			object current;
			try
			{
				if (!routine.MoveNext())
				{
					break;
				}
				current = routine.Current;
			}
			catch (Exception e)
			{
				Debug.LogError("SVStartupManager: startup step of " + entry.Owner + " failed: " + e);
				break;
			}
			yield return current;
		}
		entry.Done = true;
	}
}
