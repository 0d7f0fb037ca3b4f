/*
 * Shows one franchise entry on a profile: the building's 3D model icon, the franchise name and a
 * localized count. Update keeps refreshing the model container every frame while it is assigned.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class ProfileFranchiseCard : MonoBehaviour
{
	[SerializeField]
	protected UILabel _count;

	[SerializeField]
	protected UILabel _name;

	[SerializeField]
	protected CityUI3DModelContainer _modelContainer;

	/// <summary>
	/// Fills the card in one call. The model step is skipped when no container is assigned. Only
	/// count goes into the localized "Amount" text; total is not shown.
	/// </summary>
	public void Setup(string buildingId, string franchiseName, int count, int total)
	{
		if (_modelContainer != null)
		{
			_modelContainer.SetUI3DModelIcon(buildingId);
			_modelContainer.Update();
		}
		_name.text = franchiseName;
		_count.text = ZLoc.T2("Dialogs", "Amount", new object[]
		{
			"amount", count
		});
	}

	private void Update()
	{
		if (_modelContainer != null)
		{
			_modelContainer.Update();
		}
	}
}
