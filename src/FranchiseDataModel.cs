/*
 * Holds one franchise's data and converts it to and from the string-keyed dictionaries used for
 * storage, with a nested WeeklyEarning type that round-trips the same way. FromDictionary rebuilds
 * the model, its members and its weekly earnings, and each member gets a reference back to this
 * model. Missing keys fall back to defaults. ToDictionary writes the same keys back, and
 * ToListingData writes a smaller set. The query methods work out listing eligibility and badge
 * counts from member states, NumAdvertisedMembers and the TargetedPlayers list. The display
 * helpers look up the proto record named by ProtoId.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class FranchiseDataModel
{
    public string Id;
    public string Name;
    public string Description;
    public string EntityId;
    [ProtoIdReference(typeof(ProtoBusiness))] public string ProtoId;

    public int MaxMemberCount;
    public List<FranchiseMemberDataModel> Members;
    public int NumAdvertisedMembers;
    public List<string> TargetedPlayers;
    public long NextFreeGlobalListingAvailable;

    /// <summary>
    /// ToDictionary does not write PlayerId, AdvertisementLocked or RequestFailed, and
    /// FromDictionary does not read them, so a round trip leaves them at their defaults.
    /// </summary>
    public string PlayerId { get; set; }
    public bool AdvertisementLocked { get; set; }
    public bool RequestFailed { get; set; }
    public DateTime PurchaseDate { get; set; }
    public uint LifetimeEarnings { get; set; }

    public class WeeklyEarning
    {
        public DateTime Time;
        public uint Earnings;

        // don't remove this, needed to create new instances from dictionary
        public WeeklyEarning() {}

        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // The time is stored as the string form of DateTime.ToBinary, which keeps the Kind
            // along with the ticks. Invariant culture avoids locale-specific digit formatting, so
            // FromDictionary can parse it back with long.TryParse.
            data.Add("time", System.Convert.ToString(Time.ToBinary(), System.Globalization.CultureInfo.InvariantCulture));
            data.Add("earnings", System.Convert.ToString(Earnings, System.Globalization.CultureInfo.InvariantCulture));
            return data;
        }

        public static WeeklyEarning FromDictionary(Dictionary<string, object> from)
        {
            WeeklyEarning model = new WeeklyEarning();
            long time = 0;
            // The dictionary indexer throws if the key is absent. A value that is not a string, or
            // that does not parse as a long, makes the time fall back to SVDateTime.Now.
            if (long.TryParse(from["time"] as string, out time))
            {
                model.Time = DateTime.FromBinary(time);
            }
            else
            {
                model.Time = SVDateTime.Now;
            }
            model.Earnings = WellezoUtil.GetOrDefaultUInt32(from, "earnings", 0);

            return model;
        }

        /// <summary>
        /// Compares calendar dates only and ignores the time of day: entries at 09:00 and 23:30 on
        /// the same day return true. This is an overload taking a DateTime, not an override of
        /// object.Equals.
        /// </summary>
        public bool Equals(DateTime compTime)
        {
            return this.Time.Date.Equals(compTime.Date);
        }
    }

    public List<WeeklyEarning> WeeklyEarnings { get; set; }

    /// <summary>
    /// Both loops dereference Members and WeeklyEarnings, so both must be non-null; FromDictionary
    /// always sets both to lists.
    /// </summary>
    public Dictionary<string, object> ToDictionary()
    {
        var members = new List<object>();
        foreach (var memberData in Members)
        {
            members.Add(memberData.ToDictionary());
        }

        var earnings = new List<object>();
        foreach (var earning in WeeklyEarnings)
        {
            earnings.Add(earning.ToDictionary());
        }

        // Dates are written as ToBinary strings while the counters stay numeric, and these are the
        // keys FromDictionary reads, including targetedListingIds for TargetedPlayers.
        var data = new Dictionary<string, object>
        {
            { "id", Id },
            { "name", Name },
            { "description", Description },
            { "entityId", EntityId },
            { "protoId", ProtoId },
            { "maxMemberCount", MaxMemberCount },
            { "members", members },
            { "numAdvertisedMembers", NumAdvertisedMembers },
            { "targetedListingIds", TargetedPlayers },
            { "nextFreeAd", NextFreeGlobalListingAvailable },
            { "started", System.Convert.ToString(PurchaseDate.ToBinary(), System.Globalization.CultureInfo.InvariantCulture) },
            { "lifetimeEarnings", LifetimeEarnings },
            { "weeklyEarnings", earnings }
        };

        return data;
    }

    /// <summary>
    /// A reduced view with no members, earnings history or dates; its targeted list goes under
    /// targetedPlayers, a key FromDictionary does not read.
    /// </summary>
    public Dictionary<string, object> ToListingData()
    {
        var data = new Dictionary<string, object>
        {
            { "id", Id },
            { "name", Name },
            { "protoId", ProtoId },
            { "numAdvertisedMembers", NumAdvertisedMembers },
            { "targetedPlayers", TargetedPlayers },
            { "lifetimeEarnings", LifetimeEarnings }
        };

        return data;
    }

    public static FranchiseDataModel FromDictionary(Dictionary<string, object> dict)
    {
        // Every missing field gets a default: null strings, zero counts and earnings, an empty
        // TargetedPlayers list, and the current SVTime for the next free global listing.
        var franchiseData = new FranchiseDataModel
        {
            Id = WellezoUtil.GetOrDefaultString(dict, "id", null),
            Name = WellezoUtil.GetOrDefaultString(dict, "name", null),
            Description = WellezoUtil.GetOrDefaultString(dict, "description", null),
            EntityId = WellezoUtil.GetOrDefaultString(dict, "entityId", null),
            ProtoId = WellezoUtil.GetOrDefaultString(dict, "protoId", null),
            MaxMemberCount = WellezoUtil.GetOrDefaultInt32(dict, "maxMemberCount", 0),
            Members = new List<FranchiseMemberDataModel>(),
            NumAdvertisedMembers = WellezoUtil.GetOrDefaultInt32(dict, "numAdvertisedMembers", 0),
            TargetedPlayers = WellezoUtil.GetList<string>(dict, "targetedListingIds") ?? new List<string>(),
            NextFreeGlobalListingAvailable = WellezoUtil.GetOrDefaultInt64(dict, "nextFreeAd", SVTime.CurrentTime),
            LifetimeEarnings = WellezoUtil.GetOrDefaultUInt32(dict, "lifetimeEarnings", 0U),
            WeeklyEarnings = new List<WeeklyEarning>()
        };

        var membersList = WellezoUtil.GetList<object>(dict, "members");
        if (membersList != null)
        {
            for(int i = 0; i < membersList.Count; i++)
            {
                // Each entry is cast to a dictionary, so an element of any other type throws
                // InvalidCastException.
                franchiseData.Members.Add(FranchiseMemberDataModel.FromDictionary((Dictionary<string, object>)membersList[i], franchiseData));
            }
        }

        var purchaseDateString = WellezoUtil.GetOrDefaultString(dict, "started", null);
        long dateBinary = 0;
        // A missing or unparseable start date becomes SVDateTime.Now rather than DateTime's
        // default value.
        if(long.TryParse(purchaseDateString, out dateBinary))
        {
            franchiseData.PurchaseDate = DateTime.FromBinary(dateBinary);
        } else {
            franchiseData.PurchaseDate = SVDateTime.Now;
        }

        var earningsList = WellezoUtil.GetList<object>(dict, "weeklyEarnings");
        if (earningsList != null)
        {
            for(int i = 0; i < earningsList.Count; i++)
            {
                franchiseData.WeeklyEarnings.Add(WeeklyEarning.FromDictionary((Dictionary<string, object>)earningsList[i]));
            }
        }

        return franchiseData;
    }

    /// <summary>
    /// True only when PlayerId equals the logged-in player's ID string.
    /// </summary>
    public bool IsOwnedByPlayer()
    {
        return SVGameManager.PlayerIDString == PlayerId;
    }

    public int GetNumPendingMembers()
    {
        int count = 0;
        foreach(FranchiseMemberDataModel member in Members)
        {
            if(member.State == FranchiseMemberState.Pending)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Needs at least one pending member and fewer global adverts than pending members: with 3
    /// pending and 2 advertised it returns true, and with 3 advertised it returns false. The first
    /// check also returns false when Members is null, before GetNumPendingMembers would iterate it.
    /// </summary>
    public bool CanPostGlobalListing()
    {
        if(GetNextPendingMember() == null)
        {
            return false;
        }

        if(NumAdvertisedMembers >= GetNumPendingMembers())
        {
            return false;
        }

        return true;
    }

    public bool CanPostTargetedListing()
    {
        if(AdvertisementLocked)
        {
            return false;
        }

        // The targeted list must not already fill MaxMemberCount: with a maximum of 4 and 4
        // targeted players this returns false.
        int memberCount = MaxMemberCount - TargetedPlayers.Count;
        if(memberCount <= 0)
        {
            return false;
        }

        // Starting from the member count and subtracting every non-pending member leaves pending
        // members minus targeted players. For example, 3 members with 2 pending and 1 targeted
        // gives 3 - 1 - 1 = 1, so a listing is allowed; with 2 targeted it gives 0, so it is not.
        memberCount = Members.Count - TargetedPlayers.Count;
        foreach(FranchiseMemberDataModel member in Members)
        {
            if(member.State != FranchiseMemberState.Pending)
            {
                memberCount--;
            }
        }
        return memberCount > 0;
    }

    /// <summary>
    /// Counts global adverts only; targeted players play no part here.
    /// </summary>
    public bool IsAdvertised()
    {
        return NumAdvertisedMembers > 0;
    }

    public bool IsAdvertisedToPlayer(string playerId)
    {
        return TargetedPlayers.Contains(playerId);
    }

    public bool RemoveRequestForPlayer(string playerId)
    {
        if(!TargetedPlayers.Contains(playerId))
        {
            return false;
        }

        // List.Remove drops only the first match, so any duplicate of the ID stays in the list.
        TargetedPlayers.Remove(playerId);

        return true;
    }

    public bool RemoveAllTargetedPlayers()
    {
        TargetedPlayers.Clear();

        return true;
    }

    /// <summary>
    /// Returns the first pending member in list order, or null when none is pending or Members is
    /// null.
    /// </summary>
    public FranchiseMemberDataModel GetNextPendingMember()
    {
        if(Members == null)
        {
            return null;
        }

        foreach(FranchiseMemberDataModel member in Members)
        {
            if(member.State == FranchiseMemberState.Pending)
            {
                return member;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares each member's Owner with the given ID and returns the first match, or null when
    /// none matches.
    /// </summary>
    public FranchiseMemberDataModel GetMemberByPid(string pid)
    {
        FranchiseMemberDataModel franchiseMember = null;
        foreach(FranchiseMemberDataModel member in Members)
        {
            if(member.Owner == pid)
            {
                franchiseMember = member;
                break;
            }
        }
        return franchiseMember;
    }

    /* Business display functions */

    public ProtoBusiness GetProtoBusinessData()
    {
        return SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(ProtoId);
    }

    /// <summary>
    /// Falls back to level 1 and logs an error when ProtoId has no ProtoUpgradeableBuilding record.
    /// </summary>
    public int GetBusinessLevel()
    {
        ProtoUpgradeableBuilding protoData = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(ProtoId);
        if(protoData == null)
        {
            UnityEngine.Debug.LogError("No valid proto data for franchise");
            return 1;
        }

        return protoData.level;
    }

    public string GetBusinessPrefab()
    {
        // Returns the prefab for the record's own level, or null when the record is missing.
        ProtoUpgradeableBuilding protoData = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(ProtoId);
        if(protoData == null)
        {
            UnityEngine.Debug.LogError("No valid proto data for franchise");
            return null;
        }

        return protoData.GetPrefabForLevel(protoData.level);
    }

    public bool IsUnlockedForCurrentPlayer()
    {
        ProtoBusiness proto = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(ProtoId);
        // False when the ProtoBusiness record is missing; otherwise the answer comes from the
        // unlock prerequisite on its investment data.
        return proto != null && proto.investmentData.unlockPreReq.Met(true);
    }

    public string FormattedLifetimeEarnings
    {
        get
        {
            // Clones the current culture so that setting NumberDecimalDigits leaves the shared
            // culture untouched. Under en-US, 1234567 formats as 1,234,567.
            System.Globalization.NumberFormatInfo numberFormatInfo = (System.Globalization.CultureInfo.CurrentCulture.Clone() as System.Globalization.CultureInfo).NumberFormat;
            numberFormatInfo.NumberDecimalDigits = 0;
            return LifetimeEarnings.ToString("N", numberFormatInfo);
        }
    }

    public int GetBadgeCount()
    {
        FranchiseMemberDataModel ignored = null;
        return GetBadgeCount(out ignored);
    }

    /// <summary>
    /// Counts the members that ShouldBeBadged reports and hands back the first of them, then adds
    /// the pending members not covered by a global advert.
    /// </summary>
    public int GetBadgeCount(out FranchiseMemberDataModel firstBadge)
    {
        int badgeCount = 0;
        firstBadge = null;
        for(int index = 0; index < Members.Count; index++)
        {
            if(Members[index].ShouldBeBadged())
            {
                if(firstBadge == null)
                {
                    firstBadge = Members[index];
                }
                badgeCount++;
            }
        }

        // With 1 badged member, 3 pending and 1 advertised, the total is 1 + (3 - 1) = 3. When
        // more members are advertised than pending, this term is negative and lowers the total.
        badgeCount += GetNumPendingMembers() - NumAdvertisedMembers;

        return badgeCount;
    }

    public override string ToString()
    {
        // A null Members list is shown as a count of 0, and the advertised-to-player flag is
        // checked against the logged-in player.
        return string.Format("[Franchise Id={0} Name=\"{1}\" Description=\"{2}\" EntityId={3} ProtoId={4} Members={5}/{6} IsAdvertised={7} IsAdvertisedToPlayer={8} LifetimeEarnings={9}", 
                                Id, Name, Description, EntityId, ProtoId, Members==null?0:Members.Count, MaxMemberCount,
                                IsAdvertised()?"y":"n", IsAdvertisedToPlayer(SVGameManager.PlayerIDString)?"y":"n",
                                System.Convert.ToString(LifetimeEarnings, System.Globalization.CultureInfo.InvariantCulture));
    }
}
