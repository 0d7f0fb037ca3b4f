using UnityEngine;

/// <summary>
/// The core dialog's picture of a building: the model of the level an upgrade leads to.
/// </summary>
public class CoreDialogBuildingVisualView : CoreDialogView
{
	[SerializeField] protected CityUI3DModelContainer _modelContainer;

	public void InitWithUpgradeData(ProtoUpgradeableBuilding buildingData)
	{
		if (_modelContainer == null || buildingData == null)
		{
			return;
		}
		IProtoCityPrefab nextLevel = SVProtoDatabase.GetDataByTypeAndId<IProtoCityPrefab>(buildingData.nextLevelId);
		_modelContainer.SetUI3DModelIcon(nextLevel != null ? nextLevel : buildingData);
	}
}
