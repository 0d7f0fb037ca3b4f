// Stand-in for UnityEngine.MonoBehaviour (engine stand-in): the base of scripts. The player loop (EngineLoop)
// calls its Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy, found by reflection; it runs
// coroutines and delayed Invoke calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	// Sequential layout, so that the game's sequential-layout scripts can derive from it.
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		// True between the OnEnable and the OnDisable that the engine sent.
		internal bool m_enabledState;

		// Awake once, then OnEnable when enabled; called when the behaviour becomes active in the hierarchy.
		internal void ActivateBehaviour()
		{
			if (!m_awoken)
			{
				m_awoken = true;
				MagicMethods.Call(this, "Awake");
			}
			if (m_Enabled && !m_enabledState && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy)
			{
				m_enabledState = true;
				MagicMethods.Call(this, "OnEnable");
			}
		}

		internal void DeactivateBehaviour()
		{
			if (m_enabledState)
			{
				m_enabledState = false;
				MagicMethods.Call(this, "OnDisable");
			}
			if (m_gameObject != null && !m_gameObject.activeInHierarchy)
			{
				StopAllCoroutines();
			}
		}

		// ---- Coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine, null);
		}

		internal Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				return null;
			}
			if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine, methodName);
			co.Step();
			return co;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Coroutine.Stop(this, c => c.m_routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Coroutine.Stop(this, c => c == routine);
		}

		// Stops the coroutines that were started by this method name.
		public void StopCoroutine(string methodName)
		{
			Coroutine.Stop(this, c => c.m_methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutine.Stop(this, c => true);
		}

		// ---- Invoke ----

		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time);
		}

		public void CancelInvoke()
		{
			EngineLoop.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			EngineLoop.CancelInvokes(this, methodName);
		}
	}
}
