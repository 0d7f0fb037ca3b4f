// Stand-in for NGUI's UIButton (NGUI UI library stand-in): a button colour that can be switched off. A disabled
// button's collider is off, so touches pass it by and it gets no clicks, and it shows the disabled colour. A click
// calls the methods that its prefab lists in onClick.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	public override bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled != value)
			{
				Collider col = GetComponent<Collider>();
				if (col != null)
				{
					col.enabled = value;
					SetState(value ? State.Normal : State.Disabled, false);
				}
				else
				{
					enabled = value;
				}
			}
		}
	}

	private void OnClick()
	{
		if (isEnabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}
