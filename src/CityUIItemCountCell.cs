using UnityEngine;

/// <summary>
/// A grid cell showing an amount of an item: its icon and the count.
/// </summary>
public class CityUIItemCountCell : MonoBehaviour
{
	[SerializeField] protected UISprite _icon;
	[SerializeField] protected UILabel _countLabel;

	public void SetItemAmount(ProtoItemAmount amount)
	{
		if (amount == null)
		{
			return;
		}
		ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(amount.item);
		if (_icon != null && item != null)
		{
			UIHelper.SetIcon(_icon, item.icon);
		}
		if (_countLabel != null)
		{
			_countLabel.text = amount.amount.ToString();
		}
	}
}
