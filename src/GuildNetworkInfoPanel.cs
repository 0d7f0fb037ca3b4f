using UnityEngine;

/// <summary>
/// The panel shown while the guild manager waits for the guilds service.
/// </summary>
public class GuildNetworkInfoPanel : GuildBasePanel
{
	[SerializeField] protected GameObject _waitingContent;
	[SerializeField] protected UILabel _messageLabel;

	public void SwitchToWaiting()
	{
		if (_waitingContent != null)
		{
			_waitingContent.SetActive(true);
		}
		if (_messageLabel != null)
		{
			_messageLabel.text = LocHelper.TDialog("GuildNetwork_Waiting");
		}
	}
}
