// Stand-in for NGUI's EventDelegate (NGUI UI library stand-in): a method of a script picked in the editor, kept in a
// prefab as the script (mTarget), the method's name (mMethodName) and the objects bound to its parameters
// (mParameters), and called with them when the event it is listed under fires (UIButton.onClick).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	[SerializeField] private MonoBehaviour mTarget;
	[SerializeField] private string mMethodName;
	[SerializeField] private Parameter[] mParameters;

	/// <summary>
	/// One argument of the method, an object picked in the prefab.
	/// </summary>
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
	}

	/// <summary>
	/// Calls each delegate of the list in order.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null)
			{
				del.Execute();
			}
		}
	}

	/// <summary>
	/// Calls the method on its script with the bound arguments; false when the script is gone or has no such method.
	/// </summary>
	public bool Execute()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
		{
			return false;
		}
		object[] args = Array.ConvertAll(mParameters ?? new Parameter[0], p => (object)(p == null || p.obj == null ? null : p.obj));
		MethodInfo method = Array.Find(mTarget.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), m => m.Name == mMethodName && m.GetParameters().Length == args.Length);
		if (method == null)
		{
			Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + " of " + args.Length + " parameters");
			return false;
		}
		method.Invoke(mTarget, args);
		return true;
	}
}
