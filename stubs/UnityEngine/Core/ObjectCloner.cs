// Part of the engine stand-in: the copying behind Object.Instantiate. A GameObject (or a component's
// GameObject) is cloned with its whole child tree and components. Script fields are copied the way the engine
// serializes them: public or [SerializeField], not readonly or [NonSerialized], of a serializable kind
// (primitives, enums, strings, engine objects, engine value types, [Serializable] classes/structs, arrays and
// Lists of those), deep-copied, with references to objects inside the cloned tree pointing at the clones.
// Fields of the engine's own component kinds are all copied. Awake/OnEnable run once the whole tree exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const int MaxDepth = 10;

		private sealed class Map : Dictionary<Object, Object>
		{
			public Map() : base(ReferenceEqualityComparer.Instance)
			{
			}
		}

		internal static Object Clone(Object original, KeyValuePair<Vector3, Quaternion>? pose)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject srcRoot = original as GameObject;
			if (srcRoot == null && original is Component)
			{
				srcRoot = ((Component)original).gameObject;
			}
			if (srcRoot == null)
			{
				return CloneAsset(original);
			}

			Map map = new Map();
			GameObject root = CreateTree(srcRoot.transform, null, map);
			List<KeyValuePair<Object, Object>> pairs = new List<KeyValuePair<Object, Object>>(map);
			foreach (KeyValuePair<Object, Object> pair in pairs)
			{
				Component src = pair.Key as Component;
				if (src != null && !(src is Transform))
				{
					CopyFields(src, pair.Value, src.GetType(), map, 0);
				}
			}

			Transform rt = root.transform;
			Transform st = srcRoot.transform;
			// The clone is a root object placed where asked, or where the original is in the world.
			rt.position = pose.HasValue ? pose.Value.Key : st.position;
			rt.rotation = pose.HasValue ? pose.Value.Value : st.rotation;
			root.name = srcRoot.name + "(Clone)";

			if (root.activeInHierarchy)
			{
				GameObject.HierarchyActivationChanged(rt, true);
			}
			return map[original];
		}

		// The GameObjects and components of the tree, without any script message yet.
		private static GameObject CreateTree(Transform src, Transform parent, Map map)
		{
			GameObject srcGo = src.gameObject;
			GameObject go = new GameObject(srcGo.name);
			go.m_activeSelf = srcGo.m_activeSelf;
			go.layer = srcGo.layer;
			go.tag = srcGo.tag;
			Transform t = go.transform;
			t.m_localPosition = src.m_localPosition;
			t.m_localRotation = src.m_localRotation;
			t.m_localScale = src.m_localScale;
			if (parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			map[srcGo] = go;
			map[src] = t;
			foreach (Component c in srcGo.m_components)
			{
				if (c is Transform || c.m_destroyed)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.AttachComponent(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.m_children)
			{
				CreateTree(child, t, map);
			}
			return go;
		}

		// Materials, meshes, scriptable objects...: a new object with the same contents.
		private static Object CloneAsset(Object original)
		{
			Map map = new Map();
			Object copy;
			if (original is ScriptableObject)
			{
				copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, original.GetType(), map, 0);
			}
			else
			{
				copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.AssignNewIdentity();
				CopyFields(original, copy, original.GetType(), map, 0);
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		private static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);
		}

		private static bool IsEngineType(Type t)
		{
			return t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine."));
		}

		private static void CopyFields(object src, object dst, Type type, Map map, int depth)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				bool core = IsCoreType(t);
				bool engine = !core && IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsLiteral)
					{
						continue;
					}
					bool copy;
					if (core)
					{
						copy = f.IsDefined(typeof(SerializeField), false);
					}
					else if (engine)
					{
						copy = true;
					}
					else
					{
						copy = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized
							&& IsSerializable(f.FieldType);
					}
					if (copy)
					{
						f.SetValue(dst, CloneValue(f.GetValue(src), map, engine, depth));
					}
				}
			}
		}

		private static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializable(t.GetGenericArguments()[0]);
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType)
			{
				return false;
			}
			if (IsEngineType(t))
			{
				return true;
			}
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(ObjectCloner).Assembly;
		}

		private static object CloneValue(object value, Map map, bool engine, int depth)
		{
			if (value == null)
			{
				return null;
			}
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || typeof(Delegate).IsAssignableFrom(t))
			{
				return value;
			}
			if (depth >= MaxDepth)
			{
				return null;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				if (copy.Rank == 1)
				{
					for (int i = 0; i < copy.Length; i++)
					{
						copy.SetValue(CloneValue(array.GetValue(i), map, engine, depth + 1), i);
					}
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					copy.Add(CloneValue(item, map, engine, depth + 1));
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				return Activator.CreateInstance(t, value);
			}
			if (t.IsValueType && IsEngineType(t))
			{
				return value;
			}
			if (IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(ObjectCloner).Assembly)
			{
				object copy = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
					? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t)
					: Activator.CreateInstance(t, true);
				CopyFields(value, copy, t, map, depth + 1);
				return copy;
			}
			// Other objects held by an engine component are shared, as the engine's own data would be.
			return value;
		}
	}
}
