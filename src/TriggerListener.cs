using System;
using UnityEngine;

/// <summary>
/// One TriggerManager registration: the event type, the object listened on, and what to call.
/// </summary>
public class TriggerListener
{
	public TriggerType triggerType;
	public GameObject listenerObject;
	public Action callback;
}
