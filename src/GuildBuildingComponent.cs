using System.Collections.Generic;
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
		HashSet<GameObject> buildings = SVEntitiesManager.GetWorldEntitiesByGroupName(ProtoGuildBuilding.GROUP_NAME);
		if (buildings == null)
		{
			return limit;
		}
		foreach (GameObject building in buildings)
		{
			SVEntity entity = building != null ? building.GetComponent<SVEntity>() : null;
			ProtoGuildBuilding proto = entity != null ? SVProtoDatabase.GetDataByTypeAndId<ProtoGuildBuilding>(entity.ProtoId) : null;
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
