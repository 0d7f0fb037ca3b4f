/*
 * Abstract contract for animation backends: play a clip at a forward speed, react to transform
 * changes, invalidate and hide.
 */
using UnityEngine;

public abstract class OptimizedAnimationProvider : MonoBehaviour 
{
    public abstract void Play(string clipId, float forwardSpeed = 0f);
    public abstract void TransformChanged();
    public abstract void Invalidate();
    public abstract bool IsHidden { get; }
    public abstract void Hide(bool hide);
}
