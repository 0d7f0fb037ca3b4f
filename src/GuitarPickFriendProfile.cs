using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A guitar pick (the marker above a building) showing a player's face and name, or an NPC face.
/// </summary>
public class GuitarPickFriendProfile : MonoBehaviour
{
	public UISprite faceSprite;

	public UILabel nameLabel;

	/// <summary>
	/// Face used for a player without a picture.
	/// </summary>
	public string defaultFaceSprite;

	private string _playerId;

	public string PlayerId
	{
		get { return _playerId; }
	}

	/// <summary>
	/// Shows playerId, loading the player's profile first when it is not known yet.
	/// </summary>
	public void Setup(string playerId)
	{
		_playerId = playerId;
		Show(SocialManager.Instance.GetFriendByPID(playerId));
		if (SocialManager.Instance.GetFriendByPID(playerId) == null)
		{
			SocialManager.Instance.GetGameDataForFriends(new List<string> { playerId }, () =>
			{
				if (this != null && _playerId == playerId)
				{
					Show(SocialManager.Instance.GetFriendByPID(playerId));
				}
			});
		}
	}

	public void SetupNpc(string spriteName)
	{
		_playerId = null;
		SetFace(spriteName);
		if (nameLabel != null)
		{
			nameLabel.text = string.Empty;
		}
	}

	private void Show(Friend friend)
	{
		SetFace(friend != null && !string.IsNullOrEmpty(friend.Picture) ? friend.Picture : defaultFaceSprite);
		if (nameLabel != null)
		{
			nameLabel.text = friend != null ? friend.AnonymousOrCityName : string.Empty;
		}
	}

	private void SetFace(string spriteName)
	{
		if (faceSprite != null && !string.IsNullOrEmpty(spriteName))
		{
			faceSprite.SetSpriteWithoutResizing(spriteName);
		}
	}
}
