using UnityEngine;

/// <summary>
/// Base of the finder components that sequence effects point at. A finder is valid unless a
/// subclass finds something missing in its settings.
/// </summary>
public abstract class TargetFinder : MonoBehaviour
{
	public virtual bool ValidateFinder()
	{
		return true;
	}
}
