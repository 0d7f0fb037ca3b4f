using UnityEngine;

/// <summary>
/// The game manager's view of the board: a component on an entity (or under one) is saved under
/// that entity's id.
/// </summary>
public partial class SVGameManager
{
	partial void FindEntityId(Component component, ref string entityId)
	{
		if (SVEntitiesManager.Instance == null || component is SVEntitiesManager)
		{
			return;
		}
		for (Transform t = component.transform; t != null; t = t.parent)
		{
			string id = SVEntitiesManager.Instance.GetEntityIdByEntity(t.gameObject);
			if (!string.IsNullOrEmpty(id))
			{
				entityId = id;
				return;
			}
		}
	}
}
