/*
 * Makes the bus stop a tappable city object: a tap opens the drainer dialog when unstarted drainer
 * projects exist, or otherwise floats a localized "empty" message above the stop.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusStopController : SVTouchBehavior
{
    /// <summary>
    /// Hides the base Instance; it is set in Awake, so it stays null until this object has awoken.
    /// </summary>
    public new static BusStopController Instance
    {
        get { return _instance; }
    }

    public override bool OnTouch(SVGestureEvent gesture)
    {
        if (gesture is SVTapEvent)
        {
            List<CityProject> projects = CityProjectsManager.Instance.GetUnstartedDrainerProjects ();
            if (projects == null || projects.Count == 0)
            {
                Vector3 textPos = gameObject.transform.position;
                // Raises the text 100 world units above the stop before projecting it.
                textPos.y += 100;
                // Mapped onto the HUD camera's far plane, as the train station's fly-off text is.
                textPos = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(textPos));
                textPos.z = SVUIManager.Instance.HudCamera.farClipPlane;
                SVFlyOffTextManager.Instance.SpawnText(LocHelper.TDialog("Drainer_Empty"), textPos, 2.0f, Color.white, true, true);
            }
            else
            {
                BusStopDialog.Open();
            }
            // Taps are consumed whichever branch ran; other gestures return false.
            return true;
        }

        return false;
    }
	
    private void Awake()
    {
        _instance = this;
    }

    private static BusStopController _instance;
}
