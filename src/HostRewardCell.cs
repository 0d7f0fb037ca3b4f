/*
 * Shows one reward item as an icon and amount and reports clicks back to its owner; Init must run
 * first so itemAmount and the callback are set.
 */
using UnityEngine;
using System;
using Wellezo.Dravalin.ZLocalization;

public class HostRewardCell : MonoBehaviour
{
	[SerializeField] protected UISprite _iconSprite;
	[SerializeField] protected UILabel _amountLabel;
	[SerializeField] protected SimpleTextTooltipSpawner _tooltipSpawner;
	
	private Action<HostRewardCell> _callback;
	
	public ProtoItemAmount itemAmount { get; private set; }
		
	public void Init(ProtoItemAmount item, Action<HostRewardCell> callback)
	{
		itemAmount = item;
		_callback = callback;
		
		UIHelper.SetIconForProtoItem(_iconSprite, itemAmount.item, 0f);
		_amountLabel.text = itemAmount.amount.ToString();
	}
	
	public Vector3 GetViewportPosition()
	{
		return UICamera.mainCamera.WorldToViewportPoint(_iconSprite.transform.position);
	}
	
	/// <summary>
	/// Hands the cell itself to the callback so the handler can read itemAmount. Without a callback
	/// from Init, the click does nothing.
	/// </summary>
	void OnClick()
	{
		if(_callback != null)
		{
			_callback(this);
		}
	}
}
