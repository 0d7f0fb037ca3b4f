using UnityEngine;

/// <summary>
/// Removes the <see cref="UIPanel"/> attached to this gameobject on start.
/// </summary>
public class SVRemoveUIPanel: MonoBehaviour
{
	/// <summary>
	/// Done in Start rather than Awake so the panel exists for the rest of the object's
	/// initialisation frame.
	/// </summary>
	void Start()
	{
		UIPanel p = this.GetComponent<UIPanel>();
		
		if (p != null)
			Destroy(p);
	}
}
