/*
 * Each frame copies the source camera's field of view and its near and far clip planes to the
 * destination, each group only when its flag is set.
 */
using UnityEngine;

public class FoVMatch : MonoBehaviour 
{
    public Camera source;
    public Camera destination;
    public bool matchFoV = true;
    public bool matchClip = true;
 
	private void Update () 
    {
        if (matchFoV)
        {
		    destination.fieldOfView = source.fieldOfView;
        }
        if (matchClip)
        {
            destination.farClipPlane = source.farClipPlane;
            destination.nearClipPlane = source.nearClipPlane;
        }
	}
}
