/// <summary>
/// A text tooltip spawner whose tooltip also shows a model of the building the item comes from.
/// </summary>
public class BuildingIconTextTooltipSpawner : SimpleTextTooltipSpawner
{
	private string _buildingId;

	/// <summary>
	/// The building whose model the tooltip shows.
	/// </summary>
	public void SetPrefabDisplay(string buildingId)
	{
		_buildingId = buildingId;
	}

	protected override void DecorateTooltip(SVTooltip tooltip)
	{
		if (tooltip.modelContainer == null || string.IsNullOrEmpty(_buildingId))
		{
			return;
		}
		IProtoPrefab building = SVProtoDatabase.GetDataByTypeAndId<IProtoPrefab>(_buildingId);
		if (building != null)
		{
			UI3DModel.GenerateModelForPrefabWithParent(building.prefab, tooltip.modelContainer);
		}
	}
}
