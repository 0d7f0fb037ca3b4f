/*
 * Tracks how an animated object's local position, x-rotation and x-scale change between Update
 * calls, keeping both its starting values and the values from the last frame. Position and
 * rotation deltas are differences, while the size delta is a ratio.
 */
using UnityEngine;

public class SharedAnimationObject
{
    public GameObject animObject;
    public Vector3 prevPos;
    public float prevRotation;
    public float prevSize;
    public float startSize;
    public Vector3 startPos;

    public Vector3 posDelta;
    public float rotationDelta;
    public float sizeDelta;


    public SharedAnimationObject(GameObject obj)
    {
        animObject = obj;
        prevPos = startPos = animObject.transform.localPosition;
        prevSize = startSize = animObject.transform.localScale.x;
        // localEulerAngles.x is the rotation about the x axis, in degrees.
        prevRotation = animObject.transform.localEulerAngles.x;
    }

    public void Update()
    {
        posDelta = animObject.transform.localPosition - prevPos;
        // DeltaAngle gives the shortest signed difference, so a change from 350° to 10° reads as
        // +20, not −340.
        rotationDelta = Mathf.DeltaAngle(prevRotation, animObject.transform.localEulerAngles.x);
        sizeDelta = animObject.transform.localScale.x / prevSize;
        prevPos = animObject.transform.localPosition;
        prevRotation = animObject.transform.localEulerAngles.x;
        prevSize = animObject.transform.localScale.x;
    }
}
