// Stand-in for UnityEngine.Component (engine stand-in): a part attached to one GameObject; forwards the
// lookups (transform, GetComponent..., tag, SendMessage) to its GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Sequential layout, so that the game's sequential-layout scripts can derive from it.
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			// This gives null for a component that is not attached to any GameObject; in Unity
			// every component always belongs to one.
			get { return m_gameObject != null ? m_gameObject.m_transform : null; }
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return m_gameObject.GetComponents(type);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public Component GetComponentInChildren(Type type)
		{
			return m_gameObject.GetComponentInChildren(type);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren(type, includeInactive);
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return m_gameObject.GetComponentsInChildren(type);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component GetComponentInParent(Type type)
		{
			return m_gameObject.GetComponentInParent(type);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			return m_gameObject.GetComponentsInParent(type, includeInactive);
		}

		public T[] GetComponentsInParent<T>()
		{
			return m_gameObject.GetComponentsInParent<T>();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInParent<T>(includeInactive);
		}

	}
}
