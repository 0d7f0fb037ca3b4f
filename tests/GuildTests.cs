// Guilds between two players meeting one store of the stand-in servers. From the host, two players each buy a guild
// hall, whose tap opens the guild manager; one creates a guild there, the other finds it in the browse list and joins
// it; a member opens the guild chat from the HUD's button and sends a line. In-process: a member writes in the guild's
// chat and asks the guild for the hall's amount of goods with the chat's request button; the other reads the line and
// finds the request in their next session, and donates goods from its tile in the chat, which the first collects from
// the same tile in their next session; a closed guild's leader accepts or rejects join requests in the chat. The
// guild's weekly event: a task one member starts and finishes over two sessions scores its points, which the guild's
// entry on the event board and another member's game show; a visit to a neighbour does the task GuildTask_VisitFriend.
// The guild manager's other actions: search, join, leave; the leader promotes, demotes and removes a member from the
// member's profile, and edits the guild.
using DateTimeOffset = System.DateTimeOffset;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceStandIns;
using UnityEngine;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.GuildsV2;
using Xunit;
using GuildEventTask = GuildEventManager.GuildEventTask;

public class GuildTests
{
	// Buys the guild hall on the market's industry tab (at 726 290), places its card (at 850 140) where it is
	// dragged, and taps it (a few seconds on, when no walker on the road in front of it takes the tap): the guild building
	// opens the guild manager.
	private static readonly string[] OpenGuildHall =
	{
		"wait 1", "tap MarketButton", "wait 1", "tap 726 290", "wait 1", "drag 850 140 760 480", "wait 1", "tap ConfirmButton", "wait 3",
		"tap GuildHall_L1", "wait 1", "screen",
	};

	// A host run's commands: the guild hall's, then these.
	private static string[] AtTheGuildHall(params string[] commands)
	{
		return OpenGuildHall.Concat(commands).Concat(new[] { "quit" }).ToArray();
	}

	[Fact]
	public void AGuildCreatedAtOnePlayersGuildHallIsJoinedByAnotherFromTheBrowseList()
	{
		string store = HostRun.NewPlayerFolder();
		HostRun leader = HostRun.StartWithStore(HostRun.NewDataFolder(), store, AtTheGuildHall(
			"tap TabCreate", "wait 0.5", "type NameInput Builders", "tap CreateButton", "wait 2", "screen",
			"tap TabBrowse", "wait 1", "screen", "tap TabBrowse", "wait 1", "screen"));
		List<string> screens = leader.Screens();
		Assert.Contains("dialog GuildManagerDialog", screens[0]);
		// The new guild's page, with the leader's edit button.
		Assert.Contains(@"label GuildName ""Builders""", screens[1]);
		Assert.Contains(@"label MemberCount ""1""", screens[1]);
		Assert.Contains("button EditButton", screens[1]);
		// The page of the player's own guild is a tab of its own, with no back button.
		Assert.DoesNotContain("BackButton", screens[1]);
		// The browse list shown again shows the guild's row where it was.
		string row = Regex.Match(screens[2], @"label Name ""Builders"" at \(\d+,\d+\)").Value;
		Assert.NotEmpty(row);
		Assert.Contains(row, screens[3]);

		// The other player's guild manager opens on the browse list, whose guild's page has the join button.
		HostRun member = HostRun.StartWithStore(HostRun.NewDataFolder(), store, AtTheGuildHall(
			"tap MoreInfoButton", "wait 1", "screen", "tap JoinButton", "wait 2", "screen"));
		screens = member.Screens();
		Assert.Contains(@"label Name ""Builders""", screens[0]);
		Assert.Contains("button JoinButton", screens[1]);
		Assert.Contains(@"label GuildName ""Builders""", screens[2]);
		Assert.Contains(@"label MemberCount ""2""", screens[2]);
		Assert.Contains("button LeaveButton", screens[2]);
	}

	// The guild's chat: a member's line and goods request reach the other member, who donates from the request's
	// tile, and the first collects the donation. (The chat is opened in-process, as the HUD's guild chat button opens it.)
	[Fact]
	public void AGuildMembersChatLineAndGoodsRequestReachAnotherMemberWhoseDonationTheyCollect()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string leaderData = HostRun.NewDataFolder();
			string guildId = CreateGuild(leaderData);

			string memberId;
			string memberData = HostRun.NewDataFolder();
			// The guild hall sets the amount of goods a request asks for: the member buys and places one first.
			HostRun.StartWithStore(memberData, ServiceHost.StoreRoot, AtTheGuildHall());
			using (InProcessGame member = new InProcessGame(memberData))
			{
				member.Run("wait 1");
				memberId = SVGameManager.PlayerIDString;
				Pending.PostRequestOrInvite(guildId, null, null);
				member.Run("wait 1", "tap GuildHall_L1", "wait 1");
				Assert.Contains("dialog GuildManagerDialog", member.Screen());

				// A chat line to the guild, once the guild's dialog is closed.
				member.Run("tap CloseButton", "wait 1");
				TabbedConversationCell.ShowGuildChat(SVUIManager.Instance.CurrentHud.transform);
				member.Run("wait 1");
				member.Screen();
				Object.FindObjectOfType<GuildChatPanel>().InputField.value = "Hello builders";
				member.Run("tap SendButton", "wait 1");
				Assert.Contains(@"label ChatText ""Hello builders""", member.Screen());

				// The chat's request button asks for the guild hall's goodsRequestLimit of goods.
				member.Run("tap RequestButton", "wait 1");
				Assert.Equal(5, GuildRequestsManager.GetRequest(GuildRequestsManager.RequestCategory.Basic).Payload.Amount);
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

				// The guild's members' requests are followed. A tile shows once the request's time has come: each
				// session's clock starts at the wall clock and runs with game time, so the leader waits out the
				// member's session.
				leader.Run("wait 12");
				GuildRequestsManager.Request request = GuildRequestsManager.Instance.GetAllRequests().Find(r => r.playerId == memberId);
				Assert.NotNull(request);
				Assert.Equal("Goods", request.Payload.ResourceId);
				Assert.Equal(5, request.Payload.Amount);

				// The leader donates twice from the request's tile in the chat (one Goods a tap: donationPoints 1), which
				// shows who asks for what, and how much of it is donated.
				string tile = leader.Screen();
				Assert.Contains(@"label NameLabel ""DefaultCityName asks for Goods_name""", tile);
				Assert.Contains(@"label DonatedLabel ""0 of 5 donated""", tile);
				int goods = InventoryHelper.GetItemCount("Goods");
				leader.Run("tap DonateButton", "wait 1", "tap DonateButton", "wait 1");
				Assert.Equal(goods - 2, InventoryHelper.GetItemCount("Goods"));
				Assert.Equal(2, request.Payload.Filled);
				tile = leader.Screen();
				Assert.Contains(@"label DonatedLabel ""2 of 5 donated""", tile);
				// Only the requester collects: the donor's tile has no collect button.
				Assert.DoesNotContain("CollectButton", tile);
			}

			// The member's next session collects the donation from their request's tile.
			using (InProcessGame member = new InProcessGame(memberData))
			{
				member.Run("wait 2");
				TabbedConversationCell.ShowGuildChat(SVUIManager.Instance.CurrentHud.transform);
				member.Run("wait 4");
				string tile = member.Screen();
				Assert.Contains(@"label DonatedLabel ""2 of 5 donated""", tile);
				Assert.Contains(@"label CanCollectLabel ""2 to collect""", tile);
				int goods = InventoryHelper.GetItemCount("Goods");
				member.Run("tap CollectButton", "wait 2");
				Assert.Equal(goods + 2, InventoryHelper.GetItemCount("Goods"));
				Assert.Contains(@"label CollectedLabel ""2 of 5 collected""", member.Screen());
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	// One goods order at the starting city's factory: a step of the weekly guild task GuildTask_OrderGoods.
	private static void OrderGoods(InProcessGame game)
	{
		game.Screen();
		game.Run("tap Factory_L1", "wait 1");
		game.Screen();
		game.Run("tap ProductionOrderOption_Order_Goods_Small", "wait 1", "tap CloseButton", "wait 1");
	}

	// The guild's members joined a week ago, as the store keeps it: a member plays the weeks that start after joining.
	private static void JoinedLastWeek(string guildId)
	{
		string path = Path.Combine(GuildsServer.StoreFolder, "guild_" + guildId + ".json");
		Dictionary<string, object> guild = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(path));
		foreach (object member in ((Dictionary<string, object>)guild["members"]).Values)
		{
			((Dictionary<string, object>)member)["joined"] = DateTimeOffset.UtcNow.AddDays(-8).ToUnixTimeMilliseconds();
		}
		File.WriteAllText(path, Json.Serialize(guild));
	}

	[Fact]
	public void AWeeklyGuildTaskAMemberStartsScoresItsPointsForTheGuildOnceItsGoalIsDoneAcrossSessions()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string leaderData = HostRun.NewDataFolder();
			string guildId = null;
			string leaderId;
			using (InProcessGame leader = new InProcessGame(leaderData))
			{
				leader.Run("wait 1");
				leaderId = SVGameManager.PlayerIDString;
				Guilds.Create("Builders", string.Empty, string.Empty, true, 0, result => guildId = result.ResponseContainer.SingleItem.Id);
				leader.Run("wait 1");
			}
			JoinedLastWeek(guildId);

			using (InProcessGame leader = new InProcessGame(leaderData))
			{
				// The guild's refresh lays out the week's tasks, one of each kind (GuildEventTaskCount 3), open to start.
				leader.Run("wait 2");
				List<GuildEventTask> tasks = GuildEventManager.Instance.GetTasks().ToList();
				Assert.Equal(new[] { "GuildTask_Harvest", "GuildTask_OrderGoods", "GuildTask_VisitFriend" }, tasks.Select(t => t.data.protoData.id).OrderBy(id => id));
				Assert.All(tasks, t => Assert.Equal(GuildEventTask.State.Idle, t.state));

				bool started = false;
				GuildEventManager.Instance.StartTask(tasks.Find(t => t.data.protoData.id == "GuildTask_OrderGoods"), ok => started = ok);
				leader.Run("wait 1");
				Assert.True(started);
				GuildManager.Refresh();
				leader.Run("wait 1");
				// The task's goal takes its count from the count table: two orders.
				Assert.Equal(2, GuildEventManager.Instance.TaskTotal);
				OrderGoods(leader);
				Assert.Equal(1, GuildEventManager.Instance.TaskProgress);
			}

			using (InProcessGame leader = new InProcessGame(leaderData))
			{
				// The next session goes on from one order of two.
				leader.Run("wait 2");
				Assert.Equal(1, GuildEventManager.Instance.TaskProgress);
				Assert.Equal(2, GuildEventManager.Instance.TaskTotal);
				Assert.Equal(0, GuildEventManager.Instance.GetScore());
				OrderGoods(leader);

				// Done: the task completes itself, and the guild's next refresh scores its 10 points for the leader,
				// which the guild's entry on the event board takes.
				leader.Run("wait 1");
				GuildManager.Refresh();
				leader.Run("wait 2");
				Assert.Equal(10, GuildEventManager.Instance.GetScore());
				Assert.Equal(10, GuildManager.CurrentGuild.LocalPlayer.Trophies);
				Assert.Equal(10, GuildEventManager.Instance.Scores[guildId]);
			}

			// Another member's game replays the same week from the guild's record.
			using (InProcessGame member = new InProcessGame(HostRun.NewDataFolder()))
			{
				member.Run("wait 1");
				Pending.PostRequestOrInvite(guildId, null, null);
				member.Run("wait 1");
				GuildManager.Refresh();
				member.Run("wait 2");
				GuildEventTask done = GuildEventManager.Instance.GetTasks().First(t => t.owner == leaderId);
				Assert.Equal("GuildTask_OrderGoods", done.data.protoData.id);
				Assert.Equal(GuildEventTask.State.Complete, done.state);
				Assert.Equal(3, GuildEventManager.Instance.GetTasks().Count(t => t.owner == string.Empty));
				Assert.Equal(10, GuildManager.CurrentGuild.GetMember(leaderId).Trophies);
				Assert.Equal(10, GuildEventManager.Instance.Scores[guildId]);
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	// The guild manager as the guild hall's tap opens it (the first test taps the hall itself).
	private static string OpenGuildManagerDialog(InProcessGame game)
	{
		SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<GuildManagerDialog>("GuildManagerDialog");
		game.Run("wait 1");
		return game.Screen();
	}

	// The leader's game creates the guild "Builders", open or closed; its id.
	private static string CreateGuild(string leaderData, bool open = true)
	{
		string guildId = null;
		using (InProcessGame leader = new InProcessGame(leaderData))
		{
			leader.Run("wait 1");
			Guilds.Create("Builders", string.Empty, string.Empty, open, 0, result => guildId = result.ResponseContainer.SingleItem.Id);
			leader.Run("wait 1");
		}
		return guildId;
	}

	// A closed guild: a player's join is a request, which shows in its leader's chat with the player's name; the leader's
	// accept makes them a member, a reject of another player's request does not.
	[Fact]
	public void AJoinRequestToAClosedGuildShowsInItsLeadersChatWhereTheLeaderAcceptsOrRejectsIt()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string leaderData = HostRun.NewDataFolder();
			string guildId = CreateGuild(leaderData, false);
			string[] requesters = new string[2];
			for (int i = 0; i < 2; i++)
			{
				using (InProcessGame requester = new InProcessGame(HostRun.NewDataFolder()))
				{
					requester.Run("wait 1");
					requesters[i] = SVGameManager.PlayerIDString;
					Pending.PostRequestOrInvite(guildId, null, null);
					requester.Run("wait 1");
				}
			}

			using (InProcessGame leader = new InProcessGame(leaderData))
			{
				leader.Run("wait 2");
				TabbedConversationCell.ShowGuildChat(SVUIManager.Instance.CurrentHud.transform);
				leader.Run("wait 2");
				string chat = leader.Screen();
				Assert.Equal(2, Regex.Matches(chat, @"label JoinText ""DefaultCityName asks to join""").Count);
				Assert.Equal(2, Regex.Matches(chat, "button AcceptButton").Count);
				// The first request's tile is the upper one.
				leader.Run("tap AcceptButton", "wait 2");
				Assert.Equal("member", Role(guildId, requesters[0]));
				Assert.Single(Regex.Matches(leader.Screen(), "button RejectButton"));
				leader.Run("tap RejectButton", "wait 2");
				Assert.Null(Role(guildId, requesters[1]));
				Assert.Contains(@"label SystemText ""DefaultCityName was not let in""", leader.Screen());
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	[Fact]
	public void AGuildFoundBySearchIsJoinedAndLeftAndItsLeaderPromotesDemotesAndRemovesAMemberAndEditsIt()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string leaderData = HostRun.NewDataFolder();
			string guildId = CreateGuild(leaderData);

			string memberId;
			using (InProcessGame member = new InProcessGame(HostRun.NewDataFolder()))
			{
				member.Run("wait 1");
				memberId = SVGameManager.PlayerIDString;
				OpenGuildManagerDialog(member);
				member.Run("tap TabSearch", "wait 1");
				member.Screen();
				member.Run("type SearchInput uild", "tap SearchButton", "wait 1");
				Assert.Contains(@"label Name ""Builders""", member.Screen());
				member.Run("tap MoreInfoButton", "wait 1");
				member.Screen();
				member.Run("tap JoinButton", "wait 2");
				Assert.Equal(2, GuildManager.CurrentGuild.Members.Count);

				// Leaving, and joining again from the list.
				member.Screen();
				member.Run("tap LeaveButton", "wait 2");
				Assert.Null(GuildManager.CurrentGuild);
				Assert.Single((List<object>)GuildsServer.GetGuild(guildId)["members"]);
				member.Screen();
				member.Run("tap MoreInfoButton", "wait 1");
				member.Screen();
				member.Run("tap JoinButton", "wait 2");
				Assert.Equal(2, GuildManager.CurrentGuild.Members.Count);
			}

			using (InProcessGame leader = new InProcessGame(leaderData))
			{
				leader.Run("wait 2");
				// The member's card in the leader's guild page opens the member's profile, with the leader's buttons.
				MatchCollection cards = Regex.Matches(OpenGuildManagerDialog(leader), @"sprite MiniProfile \S+ at \((\d+),(\d+)\)");
				Assert.Equal(2, cards.Count);
				leader.Run("tap " + cards[1].Groups[1].Value + " " + cards[1].Groups[2].Value, "wait 1");
				Assert.Contains(@"label PromoteLabel ""Profile_Promote""", leader.Screen());
				leader.Run("tap PromoteButton", "wait 1");
				leader.Screen();
				leader.Run("tap Button0", "wait 1");
				Assert.Equal("leader", Role(guildId, memberId));
				Assert.Contains(@"label PromoteLabel ""Profile_Demote""", leader.Screen());
				leader.Run("tap PromoteButton", "wait 1");
				Assert.Contains(@"label Body ""GuildDemoteMemberConfirmation_Body""", leader.Screen());
				leader.Run("tap Button0", "wait 1");
				Assert.Equal("member", Role(guildId, memberId));
				leader.Screen();
				leader.Run("tap EjectButton", "wait 1");
				leader.Screen();
				leader.Run("tap Button0", "wait 1");
				Assert.Null(Role(guildId, memberId));

				// The guild's description, edited on the leader's guild page.
				OpenGuildManagerDialog(leader);
				leader.Run("tap EditButton", "wait 1");
				leader.Screen();
				leader.Run("type DescriptionInput We build", "tap SaveButton", "wait 2");
				Assert.Equal("We build", ((Dictionary<string, object>)GuildsServer.GetGuild(guildId)["guild"])["desc"]);
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	// The member's role in the guild as the service keeps it; null when not a member.
	private static string Role(string guildId, string playerId)
	{
		foreach (Dictionary<string, object> member in ((List<object>)GuildsServer.GetGuild(guildId)["members"]).Cast<Dictionary<string, object>>())
		{
			if ((string)member["playerId"] == playerId)
			{
				return (string)member["role"];
			}
		}
		return null;
	}

	// A guild member's HUD has the guild chat button (once HUD_Social is set and the city has a guild hall), whose tap
	// opens the guild's chat, where the member sends a line and asks for goods; the chat reopens in place of itself
	// after the request, and its close button closes it until the HUD's button opens it again.
	[Fact]
	public void AGuildMemberOpensTheGuildChatFromTheHudAndSendsALineAsksForGoodsAndClosesIt()
	{
		string store = HostRun.NewPlayerFolder();
		string data = HostRun.LevelTwoDataFolder();
		HostRun leader = HostRun.StartWithStore(data, store, new[] { "wait 1", "screen" }.Concat(AtTheGuildHall(
			"tap TabCreate", "wait 0.5", "type NameInput Builders", "tap CreateButton", "wait 2")).ToArray());
		Assert.DoesNotContain("GuildChatButton", leader.Screens()[0]);

		HostRun chat = HostRun.StartWithStore(data, store, "wait 2", "screen", "tap GuildChatButton", "wait 1", "screen",
			"type ChatInput Hello builders", "tap SendButton", "wait 1", "screen", "tap RequestButton", "wait 1", "screen",
			"tap CloseButton", "wait 1", "screen", "tap GuildChatButton", "wait 1", "screen", "quit");
		List<string> screens = chat.Screens();
		Assert.Contains("button GuildChatButton", screens[0]);
		Assert.Contains("button SendButton", screens[1]);
		// The line's tile (520 wide) stands on the chat's background (600 wide, at the screen's middle).
		int x = int.Parse(Regex.Match(screens[2], @"sprite \w+_chat \S+ at \((\d+),").Groups[1].Value);
		Assert.InRange(x, 600, 680);
		Assert.Single(Regex.Matches(screens[3], "button SendButton"));
		Assert.Single(Regex.Matches(screens[3], "button RequestButton"));
		Assert.DoesNotContain("SendButton", screens[4]);
		Assert.Contains("button SendButton", screens[5]);
	}

	// A visit to a neighbour from the neighbour bar is a step of the weekly guild task GuildTask_VisitFriend (one
	// visit), which its points score for the guild; a visit abandoned because the neighbour has no saved city is none.
	[Fact]
	public void AVisitToANeighbourDoesTheWeeklyGuildTaskVisitFriendButNotOneToANeighbourWithNoSavedCity()
	{
		string store = HostRun.NewDataFolder();
		string neighbourId = VisitTests.Neighbour(store, "QACity.txt");
		ServiceHost.StoreRoot = store;
		try
		{
			string data = HostRun.NewDataFolder();
			JoinedLastWeek(CreateGuild(data));
			using (InProcessGame member = new InProcessGame(data))
			{
				member.Run("wait 2");
				bool started = false;
				GuildEventManager.Instance.StartTask(GuildEventManager.Instance.GetTasks().First(t => t.data.protoData.id == "GuildTask_VisitFriend"), ok => started = ok);
				member.Run("wait 1");
				Assert.True(started);
				GuildManager.Refresh();
				member.Run("wait 1");
				Assert.Equal(1, GuildEventManager.Instance.TaskTotal);
				Assert.Equal(0, GuildEventManager.Instance.TaskProgress);

				// With the neighbour's saved city away the visit is abandoned, with its dialog, and counts for nothing.
				string city = Path.Combine(CloudStorageService.RootFolder, neighbourId, "v3.blob");
				File.Move(city, city + ".away");
				member.Run(VisitTests.OpenNeighboursProfile);
				member.Run("tap VisitButton", "wait 2");
				string screen = member.Screen();
				Assert.Contains(@"label Title ""NeighborVisit_VersionConflict_Title""", screen);
				Assert.Contains("hud HUD_Play", screen);
				Assert.Equal(0, GuildEventManager.Instance.TaskProgress);
				File.Move(city + ".away", city);
				member.Run("tap OkButton");

				member.Run(VisitTests.OpenNeighboursProfile);
				member.Run("tap VisitButton", "wait 2", "tap ExitVisitButton", "wait 6");
				Assert.Contains("hud HUD_Play", member.Screen());
				Assert.Equal(1, GuildEventManager.Instance.TaskProgress);
				GuildManager.Refresh();
				member.Run("wait 2");
				Assert.Equal(5, GuildEventManager.Instance.GetScore());
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
