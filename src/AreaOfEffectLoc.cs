/*
 * Builds localized text for area-of-effect bonuses. GetFormattedAreaOfEffectBonusString chooses a
 * plus-percent, minus-percent or plus-absolute template by type and fills in "amount". RESIDENCE
 * and BUSINESS_DECO treat the amount as a fraction and multiply it by 100, while the other types
 * round it up as it is. GetAreaOfEffectBoostLoc finds the businesses whose charge bonus list names
 * this proto and passes their names as numbered replacements into the proto's details key.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using ZLoc = Wellezo.Dravalin.ZLocalization.ZLoc;

public static class AreaOfEffectLoc
{
    public static string BuildingDetailsLocPackage = "BuildingDetails";
    public static string AoELocReplacementPrefix = "aoeBuilding_";

    public static string GetFormattedAreaOfEffectBonusString(float amount, AreaOfEffectType aoeType)
    {
        var loc = "{0}";
        switch (aoeType)
        {
            case AreaOfEffectType.RESIDENCE:
                {
                    // The fraction is scaled and rounded up; for example, 0.125 becomes
                    // CeilToInt(12.5) = 13.
                    loc = ZLoc.T2("Dialogs", "PlusPercent", new object[] { "amount", Mathf.CeilToInt(amount * 100).ToString() });
                    break;
                }
            case AreaOfEffectType.POPULATION:
                {
                    // Population is shown as an absolute count rounded up; for example, 2.1 shows
                    // as 3.
                    loc = ZLoc.T2("Dialogs", "PlusAbsolute", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            case AreaOfEffectType.BUSINESS_DECO:
                {
                    loc = ZLoc.T2("Dialogs", "PlusPercent", new object[] { "amount", Mathf.CeilToInt(amount*100).ToString() });
                    break;
                }
            case AreaOfEffectType.FARM_GOODS:
                {
                    // The amount is already a percentage here; for example, 15.2 shows as 16.
                    loc = ZLoc.T2("Dialogs", "PlusPercent", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            case AreaOfEffectType.TRUCK_GOODS:
                {
                    loc = ZLoc.T2("Dialogs", "PlusPercent", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            case AreaOfEffectType.BUSINESS_TIMER:
                {
                    // Timer types use the minus template, because the bonus reduces time.
                    loc = ZLoc.T2("Dialogs", "MinusPercent", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            case AreaOfEffectType.TRAINING_TIMER:
                {
                    loc = ZLoc.T2("Dialogs", "MinusPercent", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            case AreaOfEffectType.BUILDING_TIMER:
                {
                    loc = ZLoc.T2("Dialogs", "MinusPercent", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            case AreaOfEffectType.HEARTS:
                {
                    loc = ZLoc.T2("Dialogs", "PlusPercent", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            case AreaOfEffectType.FRANCHISE_COINS:
                {
                    loc = ZLoc.T2("Dialogs", "PlusPercent", new object[] { "amount", Mathf.CeilToInt(amount).ToString() });
                    break;
                }
            default:
                {
                    Debug.LogError("Error: Area of effect text cannot be formatted for aoeType: " + aoeType + ".");
                    // Unknown types return the raw float text without localization.
                    return amount.ToString();
                }
        }

        return loc;
    }

    public static string GetAreaOfEffectBoostLoc(ProtoData protoData)
    {
        var localizedProto = protoData as IProtoLocalized;
        if (localizedProto == null)
        {
            Debug.LogError("Cannot get area of effect boost localization for protoId: " + protoData.id + ", type is not IProtoLocalized.");
            // Protos without a details key produce an empty string.
            return string.Empty;
        }

        // get the list of businesses
        Dictionary<string, ProtoBusiness> businessProtoDictionary = SVProtoDatabase.GetDataByType<ProtoBusiness>(true);

        // Find the list of buildings that have this building as an area of effect
        HashSet<string> buildingsAffectedBy = new HashSet<string>();
        // The level is stripped so that a business listing any level of this building matches.
        string thisProtoId = protoData.StripLevelFromProtoID();
        foreach (ProtoBusiness business in businessProtoDictionary.Values)
        {
            for (int i = 0; i < business.chargeBonusProtoIDs.Length; i++)
            {
                if (business.chargeBonusProtoIDs[i] == thisProtoId)
                {
                    // The HashSet means a business that lists the proto twice, or two businesses
                    // with the same item name, appear only once.
                    buildingsAffectedBy.Add(business.GetItemName());
                }
            }
        }

        // create replacements
        int importId = 0;
        Dictionary<string, object> replacements = new Dictionary<string, object>();
        foreach (string buildingName in buildingsAffectedBy)
        {
            // The pre-increment makes keys start at aoeBuilding_1; the numbering follows HashSet
            // enumeration order, which is not the order the names were added.
            replacements[AoELocReplacementPrefix + (++importId).ToString()] = buildingName;
        }

        // Get loc
        return ZLoc.T(BuildingDetailsLocPackage, localizedProto.detailsKey, replacements);
    }
}
