using UnityEngine;

/// <summary>
/// Passes the NGUI events it gets on to target: each kind only when its flag is set.
/// </summary>
public class UIForwardEvents : MonoBehaviour
{
	public GameObject target;
	public bool onPress;
	public bool onClick;
	public bool onDrag;
	public bool onScroll;

	private void OnPress(bool isPressed)
	{
		if (onPress && target != null)
		{
			target.SendMessage("OnPress", isPressed, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnClick()
	{
		if (onClick && target != null)
		{
			target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (onDrag && target != null)
		{
			target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnScroll(float delta)
	{
		if (onScroll && target != null)
		{
			target.SendMessage("OnScroll", delta, SendMessageOptions.DontRequireReceiver);
		}
	}
}
