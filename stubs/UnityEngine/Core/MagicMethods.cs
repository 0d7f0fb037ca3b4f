// Part of the engine stand-in: finds a script's message methods (Awake, Start, Update, OnDestroy, ...,
// Invoke and SendMessage targets) by name on its concrete type, public or private, cached per type, and calls
// them the way the engine does: an exception is logged and does not stop the caller.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class MagicMethods
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		// The parameterless method of that name, searching the type and then its bases.
		internal static MethodInfo Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo found;
			if (!s_cache.TryGetValue(key, out found))
			{
				found = FindWithParameters(type, name, 0);
				s_cache[key] = found;
			}
			return found;
		}

		private static MethodInfo FindWithParameters(Type type, string name, int count)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == count)
					{
						return m;
					}
				}
			}
			return null;
		}

		// A method for SendMessage: one taking the value, or one taking nothing.
		internal static MethodInfo FindMessageTarget(Type type, string name, object value)
		{
			MethodInfo one = FindWithParameters(type, name, 1);
			if (one != null)
			{
				Type p = one.GetParameters()[0].ParameterType;
				if (value == null ? !p.IsValueType : p.IsInstanceOfType(value))
				{
					return one;
				}
			}
			return Find(type, name);
		}

		// Calls the message if the script has it. Start may be a coroutine.
		internal static void Call(MonoBehaviour target, string name)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
			{
				return;
			}
			object result = Invoke(target, m, null);
			IEnumerator routine = result as IEnumerator;
			if (routine != null)
			{
				target.StartCoroutine(routine);
			}
		}

		internal static void Call(MonoBehaviour target, string name, bool arg)
		{
			MethodInfo m = FindWithParameters(target.GetType(), name, 1);
			if (m != null && m.GetParameters()[0].ParameterType == typeof(bool))
			{
				Invoke(target, m, new object[] { arg });
			}
		}

		internal static object Invoke(MonoBehaviour target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
				return null;
			}
		}
	}
}
