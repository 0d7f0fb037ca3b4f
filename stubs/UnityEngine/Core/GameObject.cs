// Stand-in for UnityEngine.GameObject (engine stand-in): a named, active-or-not holder of components with a
// Transform, living in the scene until destroyed. Activation changes send OnEnable/OnDisable (and the first Awake).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		// All live GameObjects in creation order.
		private static readonly List<GameObject> s_all = new List<GameObject>();

		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		// Part of a prefab asset that Resources loaded: not in the scene, so no script messages reach it.
		internal bool m_isAsset;
		private string m_tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			s_all.Add(this);
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
		}

		internal static List<GameObject> AllLive()
		{
			return new List<GameObject>(s_all);
		}

		internal static void ResetStatics()
		{
			s_all.Clear();
		}

		// Takes a new object out of the scene to be part of a prefab asset.
		internal void MakeAsset()
		{
			m_isAsset = true;
			RemoveReference(s_all, this);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any number is kept here; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return m_tag; }
			// Any string is accepted as a tag here; Unity raises an error for a tag that is not
			// defined in the project's tag list.
			set { m_tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_tag == tag;
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// On a destroyed object this returns quietly; Unity throws a MissingReferenceException
			// when a destroyed GameObject is used.
			if (m_destroyed || value == m_activeSelf)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			if (wasActive != activeInHierarchy)
			{
				HierarchyActivationChanged(m_transform, !wasActive);
			}
		}

		// Sends Awake/OnEnable (becoming active) or OnDisable (becoming inactive) down the subtree of root,
		// visiting only objects whose own flag lets the change reach them.
		internal static void HierarchyActivationChanged(Transform root, bool nowActive)
		{
			HierarchyActivationChanged(root, nowActive, true);
		}

		private static void HierarchyActivationChanged(Transform root, bool nowActive, bool isRoot)
		{
			GameObject go = root.m_gameObject;
			if (!isRoot && !go.m_activeSelf || go.m_destroyed || go.m_isAsset)
			{
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				if (nowActive && !go.activeInHierarchy)
				{
					// A script's Awake deactivated the object again.
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (nowActive)
				{
					if (mb != null)
					{
						mb.ActivateBehaviour();
					}
					else
					{
						Behaviour b = c as Behaviour;
						if (b != null)
						{
							b.m_awoken = true;
						}
					}
				}
				else if (mb != null)
				{
					mb.DeactivateBehaviour();
				}
			}
			foreach (Transform child in root.m_children.ToArray())
			{
				HierarchyActivationChanged(child, nowActive, false);
			}
		}

		// ---- Components ----

		public Component AddComponent(Type componentType)
		{
			// A destroyed object gives null here; Unity throws a MissingReferenceException
			// instead.
			if (m_destroyed)
			{
				return null;
			}
			if (componentType == typeof(Transform))
			{
				return m_transform;
			}
			AddRequiredComponents(componentType);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			if (activeInHierarchy && !m_isAsset)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					mb.ActivateBehaviour();
				}
				else if (c is Behaviour)
				{
					((Behaviour)c).m_awoken = true;
				}
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		private void AddRequiredComponents(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
		}

		internal void AttachComponent(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !m_isAsset)
			{
				EngineLoop.Register(mb);
			}
		}

		internal void RemoveComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.DeactivateBehaviour();
				mb.StopAllCoroutines();
				mb.CancelInvoke();
				if (mb.m_awoken)
				{
					MagicMethods.Call(mb, "OnDestroy");
				}
			}
			RemoveReference(m_components, c);
			c.m_destroyed = true;
		}

		internal void DestroyGameObject()
		{
			if (m_destroyed)
			{
				return;
			}
			if (activeInHierarchy)
			{
				// OnDisable for the whole subtree first, as on deactivation.
				HierarchyActivationChanged(m_transform, false);
			}
			// As in Unity, every OnDestroy of the tree runs before any of its objects counts as destroyed,
			// so a parent's OnDestroy still finds its children's components.
			CallOnDestroySubtree();
			DestroySubtree();
			if (m_transform.m_parent != null)
			{
				RemoveReference(m_transform.m_parent.m_children, m_transform);
				m_transform.m_parent = null;
			}
		}

		private void CallOnDestroySubtree()
		{
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.m_gameObject.CallOnDestroySubtree();
			}
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					mb.StopAllCoroutines();
					mb.CancelInvoke();
					if (mb.m_awoken)
					{
						MagicMethods.Call(mb, "OnDestroy");
					}
				}
			}
		}

		private void DestroySubtree()
		{
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.m_gameObject.DestroySubtree();
			}
			foreach (Component c in m_components)
			{
				c.m_destroyed = true;
			}
			m_destroyed = true;
			RemoveReference(s_all, this);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			CollectComponents(type, list);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			return ToArray<T>(GetComponents(typeof(T)));
		}

		private void CollectComponents(Type type, List<Component> list)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					list.Add(c);
				}
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(type, includeInactive);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(m_transform, type, includeInactive, list);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return ToArray<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		private static void CollectInChildren(Transform t, Type type, bool includeInactive, List<Component> list)
		{
			GameObject go = t.m_gameObject;
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			go.CollectComponents(type, list);
			foreach (Transform child in t.m_children)
			{
				CollectInChildren(child, type, includeInactive, list);
			}
		}

		public Component GetComponentInParent(Type type)
		{
			Component[] all = GetComponentsInParent(type, false);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (includeInactive || t.m_gameObject.activeInHierarchy)
				{
					t.m_gameObject.CollectComponents(type, list);
				}
			}
			return list.ToArray();
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return ToArray<T>(GetComponentsInParent(typeof(T), includeInactive));
		}

		// List.Remove compares with ==, under which destroyed objects all equal null; this compares references.
		internal static void RemoveReference<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0)
			{
				list.RemoveAt(i);
			}
		}

		internal static T[] ToArray<T>(Component[] components)
		{
			T[] result = new T[components.Length];
			for (int i = 0; i < components.Length; i++)
			{
				result[i] = (T)(object)components[i];
			}
			return result;
		}

		// ---- Messages ----

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		// Calls methodName on every MonoBehaviour of this object that has it (with no argument or with one
		// that takes value).
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed)
				{
					continue;
				}
				MethodInfo m = MagicMethods.FindMessageTarget(mb.GetType(), methodName, value);
				if (m != null)
				{
					received = true;
					MagicMethods.Invoke(mb, m, m.GetParameters().Length == 0 ? null : new object[] { value });
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// ---- Lookup and creation ----

		// Finds an active GameObject by name, or by a path "a/b/c" ("/a/b/c": a is a root object).
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in AllLive())
			{
				if (!go.activeInHierarchy || go.name != first)
				{
					continue;
				}
				if (name.StartsWith("/") && go.m_transform.m_parent != null)
				{
					continue;
				}
				if (slash < 0)
				{
					return go;
				}
				Transform found = go.m_transform.Find(path.Substring(slash + 1));
				if (found != null && found.gameObject.activeInHierarchy)
				{
					return found.gameObject;
				}
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			// Only a MeshFilter with no mesh and a MeshRenderer are added; Unity also assigns the
			// primitive's mesh and adds a matching collider, such as a BoxCollider for a cube.
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}
}
