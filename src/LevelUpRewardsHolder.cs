/*
 * Adds one reward prefab per item amount under the rewards grid, sets each cell's count and lays
 * the grid out once at the end. A null array adds nothing and skips the layout.
 */
using UnityEngine;

public class LevelUpRewardsHolder : MonoBehaviour
{
	public void ShowRewardItems(ProtoItemAmount[] itemAmounts)
	{
		if (itemAmounts == null)
		{
			return;
		}
		foreach (ProtoItemAmount amount in itemAmounts)
		{
			GameObject gameObject = NGUITools.AddChild(this._rewardsGrid.gameObject, this._rewardItemPrefab);
			this._rewardsGrid.AddChild(gameObject.transform);
			CityUIItemCountCell component = gameObject.GetComponent<CityUIItemCountCell>();
			component.SetItemAmount(amount);
		}
		this._rewardsGrid.Reposition();
	}

	[SerializeField]
	protected CityUIGrid _rewardsGrid;

	[SerializeField]
	protected GameObject _rewardItemPrefab;
}
