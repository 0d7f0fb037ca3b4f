using UnityEngine;

/// <summary>
/// Physics helpers.
/// </summary>
public static class SVPhysicsHelper
{
	/// <summary>
	/// Adds a new collider of type T to the object and sets whether it is a trigger.
	/// </summary>
	public static T AddCollider<T>(GameObject obj, bool isTrigger) where T : Collider
	{
		T collider = obj.AddComponent<T>();
		collider.isTrigger = isTrigger;
		return collider;
	}
}
