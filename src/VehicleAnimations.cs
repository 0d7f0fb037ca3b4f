/*
 * Holds five inspector-assigned clips for idle, accelerating, decelerating and turning left and
 * right, exposed read-only; Vehicle.OnSpawn hands this component to its steering agent as the
 * animation map.
 */
using UnityEngine;

public class VehicleAnimations : MonoBehaviour
{
    [SerializeField]
    protected AnimationClip _idleAnim;
    [SerializeField]
    protected AnimationClip _accelerateAnim;
    [SerializeField]
    protected AnimationClip _decelerateAnim;
    [SerializeField]
    protected AnimationClip _turnLeftAnim;
    [SerializeField]
    protected AnimationClip _turnRightAnim;

    public AnimationClip IdleAnim
    {
        get { return _idleAnim; }
    }

    public AnimationClip AccelerateAnim
    {
        get { return _accelerateAnim; }
    }

    public AnimationClip DecelerateAnim
    {
        get { return _decelerateAnim; }
    }

    public AnimationClip TurnLeftAnim
    {
        get { return _turnLeftAnim; }
    }

    public AnimationClip TurnRightAnim
    {
        get { return _turnRightAnim; }
    }
}
