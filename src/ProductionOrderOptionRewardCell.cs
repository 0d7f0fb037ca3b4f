/*
 * Shows one reward entry of a production order option as its fiction icon and localized item name.
 */
using UnityEngine;

public class ProductionOrderOptionRewardCell : MonoBehaviour
{
	[SerializeField]
	protected UISprite _orderFictionIcon;
	[SerializeField]
	protected UILabel _orderFictionNameLabel;
	
	public void Init(ProtoProductionOrderOption data)
	{
		UIHelper.SetIcon(this._orderFictionIcon, data.fictionIcon);
		
		_orderFictionNameLabel.text = LocHelper.GetItemNameFromFictionName(data.fictionName);
	}
}
