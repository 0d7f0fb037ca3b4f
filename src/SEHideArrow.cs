/// <summary>
/// Removes the current bouncy arrow and finishes immediately.
/// </summary>
public class SEHideArrow : SVSequenceEffect
{
    protected override void OnStart()
    {
        base.OnStart();

        BouncyArrow.RemoveArrow();
        
        Finish();
    }
}
