using UnityEngine;
using System.Collections.Generic;

// Local notifications are managed by LocalNotificationManager.
// Use this script to toggle local or push notification support.
public class NotificationToggle : MonoBehaviour
{
	// The unique notification types that can be (dis)allowed by this switch.                    
	public string[] notifTypes;
	
	// Object to toggle on off based on the notif switch status.
	public GameObject toggleObject;
	
	// The label for this notification.
	public UILabel label;
	
	// Indicates whether the notif type provided are local notifications (or push notifications).
	public bool isLocal = true;
	
	void Start()
	{
		if (toggleObject != null)
		{
			// The shown state comes from the first type only.
			toggleObject.SetActive(IsEnabled());
		}
	}
	
	// Handles the flipping of switches between the toggle states.
	void OnClick()
	{
		if (notifTypes != null && notifTypes.Length > 0)
		{
			// Check if it is enabled or not, to allow toggling to opposite.
			bool enabled = IsEnabled();
			
			// Toggle the image to show the state of the switch at new state.
			if (toggleObject != null)
			{
				toggleObject.SetActive(!enabled);
			}
			
			// Every type is set to the opposite of the first type's state, so a mixed set ends up
			// uniform after one click.
			for (int i = 0; i < notifTypes.Length; i++)
			{
				if (isLocal)
				{
					// Switch the new state stored in the notif queue.
					if (!enabled)
					{
						// The managers keep a list of disabled types, so enabling means removing
						// the type and disabling means adding it once.
						LocalNotificationManager.Instance.DisabledNotifTypes.Remove(notifTypes[i]);
					}
					else if (!LocalNotificationManager.Instance.DisabledNotifTypes.Contains(notifTypes[i]))
					{
						LocalNotificationManager.Instance.DisabledNotifTypes.Add(notifTypes[i]);
					}
				}
				else
				{						
					int notifId = PushNotificationManager.Instance.GetNotifIdForType(notifTypes[i]);
					// A result of -1 means the push manager has no id for this type.
					if (notifId == -1)
					{
						Debug.LogError("Could not find notif id for type=" + notifTypes[i]);
					}
					// Enable this notif...
					if (!enabled)
					{
						PushNotificationManager.Instance.DisabledNotifTypes.Remove(notifId);
					}
					// Disable this notif...
					else if (!PushNotificationManager.Instance.DisabledNotifTypes.Contains(notifId))
					{
						PushNotificationManager.Instance.DisabledNotifTypes.Add(notifId);
					}
				}
			}
			
			// The event is tracked under the first type with the new state.
			StatManager.Instance.TrackCount("settings", "click", "notif_select", notifTypes[0], (!enabled ? "notif_on" : "notif_off"), 1);
		}
	}
	
	// Determines if the provided type is enabled or disabled.
	private bool IsEnabled()
	{
		bool enabled = false;
		
		if (notifTypes != null && notifTypes.Length > 0)
		{
			if (isLocal)
			{
				// A type is enabled when it is absent from the disabled list. A null or empty type
				// list reads as disabled.
				enabled = !LocalNotificationManager.Instance.DisabledNotifTypes.Contains(notifTypes[0]);
			}
			else
			{
				enabled = !PushNotificationManager.Instance.DisabledNotifTypes.Contains(PushNotificationManager.Instance.GetNotifIdForType(notifTypes[0]));
			}
		}
		
		return enabled;
	}
}
