/*
 * Holds one player's membership record in a franchise and converts it to and from a string-keyed
 * dictionary. ParentFranchise is excluded from serialization and is supplied by the caller of
 * FromDictionary.
 */
using System;
using System.Collections.Generic;

/* PERSISTENT DATA MODEL */
[Serializable]
public class FranchiseMemberDataModel
{
    public FranchiseMemberState State;
    public string Owner;
    public int MasteryLevel;
    public long LastUpdateTime;
    public int RemindCounter;

    public long OwnerPurchaseTime;
    public ProtoItemAmount RemainingReward;

    [NonSerialized]
    public FranchiseDataModel ParentFranchise;

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>()
        {
            { "state", (int)State },
            { "owner", Owner },
            { "masteryLevel", MasteryLevel },
            { "lastUpdate", LastUpdateTime },
            { "remindCounter", RemindCounter },
            { "ownerPurchaseTime", OwnerPurchaseTime },
        };

        // optional.
        if (RemainingReward != null)
        {
            // Written only when present; FromDictionary leaves it null when the key is absent.
            dict.Add("reward", ProtoItemAmount.Serialize(RemainingReward));
        }

        return dict;
    }

    public static FranchiseMemberDataModel FromDictionary(Dictionary<string, object> dict, FranchiseDataModel franchiseData)
    {
        FranchiseMemberDataModel data = new FranchiseMemberDataModel();
        // Missing keys fall back to defaults: state 0, null owner, and zero for numbers and times.
        data.State = (FranchiseMemberState)dict.GetOrDefaultInt32("state", 0);
        data.Owner = dict.GetOrDefaultString("owner", null);
        data.MasteryLevel = dict.GetOrDefaultInt32("masteryLevel", 0);
        data.LastUpdateTime = dict.GetOrDefaultInt64("lastUpdate", 0L);
        data.RemindCounter = dict.GetOrDefaultInt32("remindCounter", 0);

        data.OwnerPurchaseTime = dict.GetOrDefaultInt64("ownerPurchaseTime", 0L);

        if (dict.ContainsKey("reward"))
        {
            data.RemainingReward = ProtoItemAmount.Deserialize(dict["reward"] as string);
        }

        data.ParentFranchise = franchiseData;
        return data;
    }

    public override string ToString()
    {
        return string.Format("[FranchiseMember State={0} Owner={1} MasteryLevel={2} LastUpdateTime={3} RemindCounter={4}", 
            State,
            Owner,
            MasteryLevel,
            LastUpdateTime.ToString(),
            RemindCounter);
    }

    /// <summary>
    /// Badged when Accepted, when a reward is unclaimed, or when Funded with RemindCounter 0 or an
    /// expired cooldown. Example: Funded, counter 2, LastUpdateTime 1000, delay 600, now 1700 gives
    /// 1700 &gt; 1600, so it is badged.
    /// </summary>
    public bool ShouldBeBadged()
    {
        bool bRemind    = (State == FranchiseMemberState.Accepted);
        bool bCollect   = (RemainingReward != null);

        bool bConstruct = RemindCounter == 0 && State == FranchiseMemberState.Funded;
        if (!bRemind && !bCollect && !bConstruct && State == FranchiseMemberState.Funded)
        {
            long remindDelay = (long)SVProtoDatabase.GetSetting("Franchises_RemindDelay");
            long cooldown = LastUpdateTime + remindDelay;
            bConstruct = SVTime.CurrentTime > cooldown;
        }
        
        return (bRemind || bCollect || bConstruct); 
    }
}
