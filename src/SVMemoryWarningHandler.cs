/*
 * Forwards a memory-warning message to every handler subscribed to the static event.
 */
using UnityEngine;

public class SVMemoryWarningHandler : MonoBehaviour {

    public delegate void AppDidReceiveMemoryWarning(string message);

    public static event AppDidReceiveMemoryWarning OnAppDidReceiveMemoryWarning;



    public void appDidReceiveMemoryWarning(string message)
    {
        // No subscribers means a null event, so the message is dropped.
        if (OnAppDidReceiveMemoryWarning != null)
        {
            OnAppDidReceiveMemoryWarning(message);
        }
    }


}
