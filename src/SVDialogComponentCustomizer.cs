using UnityEngine;

/// <summary>
/// Helper class for common CustomizableComponentData and prefab linkage.
/// This does no actual customization on its own, and we can make these and do further component-specific functionality.
/// </summary>
public abstract class SVDialogComponentCustomizer<TData> : MonoBehaviour where TData : SVCustomizableComponentData
{
	/// <summary>
	/// Assigned per instance in the Inspector.
	/// </summary>
	public string tag;

	public abstract void CustomizeFromData(TData data);
}

[System.Serializable]
public abstract class SVCustomizableComponentData
{
	public string tag;

	public SVCustomizableComponentData()
	{
		// A new instance starts with a null tag.
		this.tag = null;
	}

	public SVCustomizableComponentData(SVCustomizableComponentData source)
	{
		if (source != null)
		{
			// An empty tag is stored as null, so later checks only need to handle null. A null
			// source also leaves the tag null.
			this.tag = !string.IsNullOrEmpty(source.tag) ? source.tag : null;
		}
	}
}
