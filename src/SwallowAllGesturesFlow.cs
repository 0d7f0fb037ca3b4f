/// <summary>
/// Gesture listener that claims every gesture, so none pass beyond it.
/// </summary>
public class SwallowAllGesturesFlow : IGestureListener
{
    public SwallowAllGesturesFlow()
    {
    }

    public bool HandleGesture(SVGestureEvent gesture)
    {
        return true;
    }
}
