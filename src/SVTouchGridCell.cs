using UnityEngine;

/// <summary>
/// A cell of a scrolling grid that takes touches: OnPress, OnClick, and OnHeld once a press has
/// lasted holdSeconds without a drag. Drags and scrolls on it can be passed to the grid's drag
/// panel so the grid still scrolls.
/// </summary>
public class SVTouchGridCell : MonoBehaviour
{
	public float holdSeconds = 0.6f;

	private float _pressStart = -1f;

	public virtual void OnPress(bool pressed)
	{
		_pressStart = pressed ? Time.time : -1f;
	}

	public virtual void OnHeld()
	{
	}

	public virtual void OnClick()
	{
	}

	protected void OnDrag(Vector2 delta)
	{
		_pressStart = -1f;
	}

	protected void Update()
	{
		if (_pressStart >= 0f && Time.time - _pressStart >= holdSeconds)
		{
			_pressStart = -1f;
			OnHeld();
		}
	}

	/// <summary>
	/// Makes every collider of the cell pass its presses, drags and scrolls on to the drag panel.
	/// </summary>
	public void AddUIForwardEvents(UIDragScrollView dragPanel)
	{
		if (dragPanel == null)
		{
			return;
		}
		foreach (Collider collider in GetComponentsInChildren<Collider>(true))
		{
			UIForwardEvents forward = collider.gameObject.GetComponent<UIForwardEvents>();
			if (forward == null)
			{
				forward = collider.gameObject.AddComponent<UIForwardEvents>();
			}
			forward.target = dragPanel.gameObject;
			forward.onPress = true;
			forward.onDrag = true;
			forward.onScroll = true;
		}
	}
}
