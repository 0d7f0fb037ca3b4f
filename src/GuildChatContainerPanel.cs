using UnityEngine;

/// <summary>
/// The frame the guild chat sits in; Content is what the frame shows under the parent it was put
/// in (the guild chat prefab's own root), where the chat reopens. Close takes the frame away
/// (sliding it out first when animated).
/// </summary>
public class GuildChatContainerPanel : MonoBehaviour
{
	public GameObject Content;

	[SerializeField] protected UISimpleTweenerGroup _closeTweeners;

	private bool _closing;

	public void Close(bool animate)
	{
		if (_closing)
		{
			return;
		}
		_closing = true;
		if (animate && _closeTweeners != null)
		{
			_closeTweeners.DoTween(delegate
			{
				if (this != null)
				{
					Destroy(gameObject);
				}
			});
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
