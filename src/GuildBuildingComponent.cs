using UnityEngine;

/// <summary>
/// The guild building of the city: guilds open up once one is placed; its proto sets how many goods a member
/// may ask the guild for. Also tracks the guild screens' stats.
/// </summary>
public class GuildBuildingComponent : MonoBehaviour
{
	/// <summary>
	/// The city has a guild building.
	/// </summary>
	public static bool IsPurchased()
	{
		return SVEntitiesManager.GetNumEntitiesOnWorldByGroupName(ProtoGuildBuilding.GROUP_NAME) > 0;
	}

	/// <summary>
	/// How many goods one guild request may ask for: the largest goodsRequestLimit of the placed guild
	/// buildings; 0 without one.
	/// </summary>
	public static int GetGoodsRequestLimit()
	{
		int limit = 0;
		foreach (string protoId in SVEntitiesManager.GetUniqueWorldEntitiesByGroupName(ProtoGuildBuilding.GROUP_NAME))
		{
			ProtoGuildBuilding proto = SVProtoDatabase.GetDataByTypeAndId<ProtoGuildBuilding>(protoId);
			if (proto != null && proto.goodsRequestLimit > limit)
			{
				limit = proto.goodsRequestLimit;
			}
		}
		return limit;
	}

	/// <summary>
	/// Counts a guild action ("view", "join_guild", "send_resources", ...) with the guild it concerns.
	/// </summary>
	public static void LogStat(string action, string guildId = null, string family = null, string genus = null, int channel = 0, string screenName = null)
	{
		if (StatManager.Instance == null)
		{
			return;
		}
		StatManager.Instance.TrackCount("guild", action, screenName ?? "guild", guildId, family, genus, 1, channel != 0 ? WellezoConvert.ToStringInvariant(channel) : null);
	}
}
