// Stand-in for UnityEngine.Object (engine stand-in): the base of every engine object. A destroyed object
// compares equal to null and converts to false; Destroy takes effect at the end of the frame; Instantiate clones.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Sequential layout, so that the game's sequential-layout scripts can derive from it.
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public class Object
	{
		private static int s_nextId;
		// Objects that are not part of a scene (materials, meshes, scriptable objects, text assets...), held weakly.
		private static readonly ConditionalWeakTable<Object, object> s_assets = new ConditionalWeakTable<Object, object>();
		private static readonly List<Object> s_pendingDestroy = new List<Object>();

		private int m_instanceId;
		private string m_name = "";
		internal bool m_destroyed;
		internal bool m_dontDestroyOnLoad;

		public Object()
		{
			m_instanceId = ++s_nextId;
			if (!(this is GameObject) && !(this is Component))
			{
				s_assets.AddOrUpdate(this, null);
			}
		}

		public string name
		{
			get
			{
				Component c = this as Component;
				if (c != null && c.m_gameObject != null)
				{
					return c.m_gameObject.name;
				}
				return m_name;
			}
			set
			{
				Component c = this as Component;
				if (c != null && c.m_gameObject != null)
				{
					c.m_gameObject.name = value;
				}
				else
				{
					m_name = value ?? "";
				}
			}
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (ReferenceEquals(o, null) && other != null)
			{
				return false;
			}
			return this == o;
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || s_pendingDestroy.Contains(obj))
			{
				return;
			}
			s_pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				go.DestroyGameObject();
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed; destroy its GameObject instead.");
					return;
				}
				if (c.m_gameObject != null)
				{
					c.m_gameObject.RemoveComponent(c);
				}
				else
				{
					c.m_destroyed = true;
				}
				return;
			}
			obj.m_destroyed = true;
			s_assets.Remove(obj);
		}

		// Runs at the end of each frame.
		internal static void ProcessDestroys()
		{
			// Destroying may call OnDestroy, which may Destroy more; those go in the same pass.
			for (int i = 0; i < s_pendingDestroy.Count; i++)
			{
				DestroyNow(s_pendingDestroy[i]);
			}
			s_pendingDestroy.Clear();
		}

		internal static void ResetStatics()
		{
			s_pendingDestroy.Clear();
			s_assets.Clear();
		}

		internal static IEnumerable<Object> LiveAssets()
		{
			List<Object> list = new List<Object>();
			foreach (KeyValuePair<Object, object> pair in s_assets)
			{
				if (!pair.Key.m_destroyed)
				{
					list.Add(pair.Key);
				}
			}
			list.Sort((a, b) => a.m_instanceId.CompareTo(b.m_instanceId));
			return list;
		}

		// ---- Scene persistence and lookup ----

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target))
			{
				return;
			}
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null)
			{
				go = c.gameObject;
			}
			if (go != null)
			{
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
			else
			{
				target.m_dontDestroyOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjects(type, false, true);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return FindObjects(type, false, false);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		// Live objects of a type: GameObjects and their components (only active ones unless includeInactive),
		// and the other live objects (assets) when asked for all or for a kind that is not part of a scene.
		internal static Object[] FindObjects(Type type, bool includeInactive, bool firstOnly)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in GameObject.AllLive())
			{
				if (!includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (Component c in go.m_components)
				{
					if (type.IsInstanceOfType(c) && !c.m_destroyed)
					{
						result.Add(c);
					}
				}
				if (firstOnly && result.Count > 0)
				{
					return TypedArray(type, result);
				}
			}
			if (includeInactive || !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				foreach (Object o in LiveAssets())
				{
					if (type.IsInstanceOfType(o))
					{
						result.Add(o);
					}
				}
			}
			return TypedArray(type, result);
		}

		// As the engine does, the array's element type is the type asked for, so callers may cast it.
		private static Object[] TypedArray(Type type, List<Object> items)
		{
			Object[] array = (Object[])Array.CreateInstance(type, items.Count);
			items.CopyTo(array);
			return array;
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Clone(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return ObjectCloner.Clone(original, new KeyValuePair<Vector3, Quaternion>(position, rotation));
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		// Used by the cloner for objects that are not GameObjects/components.
		internal void AssignNewIdentity()
		{
			m_instanceId = ++s_nextId;
			m_destroyed = false;
			m_dontDestroyOnLoad = false;
			if (!(this is GameObject) && !(this is Component))
			{
				s_assets.AddOrUpdate(this, null);
			}
		}
	}
}
