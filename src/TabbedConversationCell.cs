using UnityEngine;

/// <summary>
/// The conversation tabs of the social area: a tap on the cell shows the guild chat under chatParent.
/// ShowGuildChat puts the guild chat (the prefab that the ProtoUIManagerData entry "GuildChat" names,
/// a GuildChatContainerPanel holding the GuildChatPanel) under a parent, in place of any guild chat
/// shown there before, so that it reads the conversation afresh.
/// </summary>
public class TabbedConversationCell : MonoBehaviour
{
	private const string kGuildChatUIId = "GuildChat";

	public Transform chatParent;

	private void OnClick()
	{
		ShowGuildChat(chatParent);
	}

	public static void ShowGuildChat(Transform parent)
	{
		if (parent == null)
		{
			return;
		}
		foreach (GuildChatContainerPanel shown in parent.GetComponentsInChildren<GuildChatContainerPanel>())
		{
			// The parent itself is kept; only chats below it are replaced.
			if (shown.transform != parent)
			{
				shown.Close(false);
			}
		}

		ProtoUIManagerData entry = SVProtoDatabase.GetDataByTypeAndId<ProtoUIManagerData>(kGuildChatUIId);
		GameObject prefab = (entry != null && !string.IsNullOrEmpty(entry.prefabName)) ? SVAssetManager.Load<GameObject>(entry.prefabName) : null;
		if (prefab == null)
		{
			Debug.LogError("TabbedConversationCell: no guild chat prefab (UI entry " + kGuildChatUIId + ")");
			return;
		}
		NGUITools.AddChild(parent.gameObject, prefab);
	}
}
