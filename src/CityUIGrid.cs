using UnityEngine;

public class CityUIGrid : UIGrid
{
	public event OnReposition BeforeGridRepositioned;
	public event OnReposition OnGridRepositioned;

	/// <summary>
	/// Also runnable from the inspector. BeforeGridRepositioned fires before the children move, and
	/// OnGridRepositioned fires after they have their new positions.
	/// </summary>
	[ContextMenu("Execute")]
	public override void Reposition () {

		// Call the equivalent of onBeforeRepositioned
		if (BeforeGridRepositioned != null)
		{
			BeforeGridRepositioned();
		}

		// Reposition child controllers
		base.Reposition();
		
		// Call the equivalent of onRepositioned
		if (OnGridRepositioned != null)
		{
			OnGridRepositioned();
		}
	}
}
