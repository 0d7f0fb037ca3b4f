// Guilds between two players' games meeting one store of the stand-in servers: one creates a guild in the guild
// manager, the other finds it in the browse list, joins it, writes in the guild's chat and asks the guild for goods;
// the first reads the line and finds the request in their next session, and donates goods from its tile in the chat,
// which the second collects from the same tile in their next session.
using ServiceStandIns;
using UnityEngine;
using Xunit;

public class GuildTests
{
	private static void OpenGuildManager(InProcessGame game)
	{
		// The guild building's tap (GuildManager.OpenManagerOrLockedDialog) opens this dialog.
		SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<GuildManagerDialog>("GuildManagerDialog");
		game.Run("wait 1");
		game.Screen();
	}

	[Fact]
	public void AGuildCreatedByOnePlayerIsJoinedByAnotherWhoseChatLineAndGoodsRequestTheFirstReceives()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string leaderData = HostRun.NewDataFolder();
			using (InProcessGame leader = new InProcessGame(leaderData))
			{
				OpenGuildManager(leader);
				leader.Run("tap TabCreate", "wait 0.5");
				leader.Screen();
				Object.FindObjectOfType<GuildCreatePanel>().GetComponentInChildren<UIInput>().value = "Builders";
				leader.Run("tap CreateButton", "wait 2");
				Assert.NotNull(GuildManager.CurrentGuild);
				Assert.Equal("Builders", GuildManager.CurrentGuild.Name);
			}

			string memberId;
			string memberData = HostRun.NewDataFolder();
			using (InProcessGame member = new InProcessGame(memberData))
			{
				memberId = SVGameManager.PlayerIDString;
				OpenGuildManager(member);
				string browse = member.Screen();
				Assert.Contains(@"label Name ""Builders""", browse);
				member.Run("tap MoreInfoButton", "wait 1");
				member.Screen();
				member.Run("tap JoinButton", "wait 2");
				Assert.NotNull(GuildManager.CurrentGuild);
				Assert.Equal(2, GuildManager.CurrentGuild.Members.Count);

				// A chat line to the guild.
				TabbedConversationCell.ShowGuildChat(SVUIManager.Instance.CurrentHud.transform);
				member.Run("wait 1");
				member.Screen();
				Object.FindObjectOfType<GuildChatPanel>().InputField.value = "Hello builders";
				member.Run("tap SendButton", "wait 1");
				Assert.Contains(@"label ChatText ""Hello builders""", member.Screen());

				// What the chat's request button asks (ButtonGuildRequest).
				bool sent = false;
				GuildRequestsManager.GetRequest(GuildRequestsManager.RequestCategory.Basic).IssueRequest("Goods", 5, ok => sent = ok);
				member.Run("wait 1");
				Assert.True(sent);
			}

			// The leader's next session reads the line in the guild's chat.
			using (InProcessGame leader = new InProcessGame(leaderData))
			{
				leader.Run("wait 2");
				Assert.NotNull(GuildManager.CurrentGuild);
				TabbedConversationCell.ShowGuildChat(SVUIManager.Instance.CurrentHud.transform);
				leader.Run("wait 1");
				string chat = leader.Screen();
				Assert.Contains(@"label ChatText ""Hello builders""", chat);

				// The guild's members' requests are followed.
				leader.Run("wait 4");
				GuildRequestsManager.Request request = GuildRequestsManager.Instance.GetAllRequests().Find(r => r.playerId == memberId);
				Assert.NotNull(request);
				Assert.Equal("Goods", request.Payload.ResourceId);
				Assert.Equal(5, request.Payload.Amount);

				// The leader donates from the request's tile in the chat (one Goods a tap: donationPoints 1).
				leader.Screen();
				int goods = InventoryHelper.GetItemCount("Goods");
				leader.Run("tap DonateButton", "wait 1");
				Assert.Equal(goods - 1, InventoryHelper.GetItemCount("Goods"));
				Assert.Equal(1, request.Payload.Filled);
			}

			// The member's next session collects the donation from their request's tile.
			using (InProcessGame member = new InProcessGame(memberData))
			{
				member.Run("wait 2");
				TabbedConversationCell.ShowGuildChat(SVUIManager.Instance.CurrentHud.transform);
				member.Run("wait 4");
				member.Screen();
				int goods = InventoryHelper.GetItemCount("Goods");
				member.Run("tap CollectButton", "wait 2");
				Assert.Equal(goods + 1, InventoryHelper.GetItemCount("Goods"));
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
