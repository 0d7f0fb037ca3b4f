// Stand-in for NGUI's EventDelegate (NGUI UI library stand-in): a method of a script picked in the editor, kept in a
// prefab as the script (mTarget) and the method's name (mMethodName), and called without arguments when the event
// it is listed under fires (UIButton.onClick).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	[SerializeField] private MonoBehaviour mTarget;
	[SerializeField] private string mMethodName;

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
	/// Calls the method on its script; false when the script is gone or has no such method.
	/// </summary>
	public bool Execute()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
		{
			return false;
		}
		MethodInfo method = mTarget.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		if (method == null)
		{
			Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + "()");
			return false;
		}
		method.Invoke(mTarget, null);
		return true;
	}
}
