using UnityEngine;

/// <summary>
/// Gives an entity's object its board id, the key under which SVEntitiesManager keeps it (and
/// under which the save, franchises and city projects refer to it). Empty when the object is not
/// a known entity.
/// </summary>
public class SVEntityId : MonoBehaviour
{
	public string Id
	{
		get
		{
			if (SVEntitiesManager.Instance == null)
			{
				return string.Empty;
			}
			return SVEntitiesManager.Instance.GetEntityIdByEntity(gameObject) ?? string.Empty;
		}
	}
}
