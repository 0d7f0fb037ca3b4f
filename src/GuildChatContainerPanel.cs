using UnityEngine;

/// <summary>
/// The frame the guild chat sits in; Content is the object the chat's cells live under. Close
/// takes the frame away (sliding it out first when animated).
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
