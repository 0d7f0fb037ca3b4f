public partial class SVProtoSerializer2 : ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Reads one train station message body from the reader's current position up to the end of the
    /// enclosing sub-item or stream. A field that is never present leaves its property as the
    /// constructor set it.
    /// </summary>
    private static ProtoTrainStation ReadProtoTrainStation(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoTrainStation();
        int num;
        // ReadFieldHeader returns 0 at the end of the current sub-item or stream, so this loop
        // reads exactly one message body. A scalar field that appears twice is simply assigned
        // again, so the last value wins.
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    // Skipping consumes the unknown field's payload according to its wire type.
                    // Without it, the next header would be read from inside that payload and every
                    // later field would be misread.
                    reader.SkipField();
                    break;
                // With wire type 2, field 182 has the header varint 182 * 8 + 2 = 1458, which
                // takes two bytes. Fields 1 to 15 fit in one byte.
                case 182:
                {
                    // StartSubItem reads the length prefix and limits the reader to that many
                    // bytes. EndSubItem, given the same token, checks that the body was fully
                    // consumed and lifts the limit. Each start needs its matching end, in this
                    // order, or the outer loop resumes at the wrong position.
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested message is read into a fresh object that replaces obj. Values
                    // read from earlier fields of this message are dropped, and fields that follow
                    // the sub-item are written onto the replacement. A second field 182 replaces
                    // it again.
                    obj = ReadProtoTrainStation(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    obj.prefab = reader.ReadString();
                    break;
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj.investmentData = ReadProtoInvestment(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 6:
                    obj.marketCategoryId = reader.ReadString();
                    break;
                case 7:
                    obj.marketPriority = reader.ReadInt32();
                    break;
                case 8:
                {
                    var list = new System.Collections.Generic.List<ProtoPlusCapPreReq>();
                    // The loop has already consumed the first header of the run, so the do-while
                    // reads one element before testing. TryReadFieldHeader only consumes the next
                    // header if it carries this same number, so the list gathers one consecutive
                    // run.
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoPlusCapPreReq(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    // A present field always yields an array with at least one element. A later,
                    // separate run of field 8 builds a new list and replaces this array instead of
                    // appending to it.
                    obj.capPreReqs = list.ToArray();
                    break;
                }
                case 10:
                    obj.peepSpawnCount = reader.ReadInt32();
                    break;
                case 11:
                    obj.storable = reader.ReadBoolean();
                    break;
                case 12:
                    // ReadFloat is a helper of this class, not a ProtoReader method, and every
                    // float field in these readers goes through it.
                    obj.marketBuildingIconYOffset = ReadFloat(reader);
                    break;
                case 13:
                    obj.cardDetailsIcon = reader.ReadString();
                    break;
                case 14:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        // Each tag is its own length-delimited entry carrying the same field
                        // number, so a run of N tags costs N headers.
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.tags = list.ToArray();
                    break;
                }
                case 15:
                    obj.helpDialog = reader.ReadString();
                    break;
                case 16:
                    obj.useBuildingLevelForLocId = reader.ReadBoolean();
                    break;
                case 21:
                    // Here field 21 is an int32 level, but the gateway reader reads field 21 as a
                    // string. Field numbers only carry meaning within one message type.
                    obj.level = reader.ReadInt32();
                    break;
                case 22:
                    obj.nextLevelId = reader.ReadString();
                    break;
                case 23:
                    obj.upgradeSound = reader.ReadString();
                    break;
                // Field 102 is far above the others. Any number without a case, including those in
                // between, falls to the default and is skipped.
                case 102:
                    obj.maxVisitActions = reader.ReadInt32();
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads one franchise league message body. The previous and next league ids are stored as
    /// read; nothing here checks that they name existing leagues.
    /// </summary>
    private static ProtoFranchiseLeague ReadProtoFranchiseLeague(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoFranchiseLeague();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 183:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // As with the other self-typed fields, the nested league replaces obj, and
                    // fields 1 to 4 read before it are lost.
                    obj = ReadProtoFranchiseLeague(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    obj.icon = reader.ReadString();
                    break;
                case 2:
                    obj.previousLeagueId = reader.ReadString();
                    break;
                case 3:
                    obj.nextLeagueId = reader.ReadString();
                    break;
                case 4:
                    obj.bonusVisitGoods = reader.ReadInt32();
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Matches the train station reader for fields 1 to 16. It differs at field 21 and has no
    /// fields 22, 23 or 102, so those are skipped here.
    /// </summary>
    private static ProtoGateway ReadProtoGateway(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoGateway();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 184:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested gateway replaces obj, so only fields that come after this
                    // sub-item survive on the returned object.
                    obj = ReadProtoGateway(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    obj.prefab = reader.ReadString();
                    break;
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj.investmentData = ReadProtoInvestment(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 6:
                    obj.marketCategoryId = reader.ReadString();
                    break;
                case 7:
                    obj.marketPriority = reader.ReadInt32();
                    break;
                case 8:
                {
                    var list = new System.Collections.Generic.List<ProtoPlusCapPreReq>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoPlusCapPreReq(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.capPreReqs = list.ToArray();
                    break;
                }
                case 10:
                    obj.peepSpawnCount = reader.ReadInt32();
                    break;
                case 11:
                    obj.storable = reader.ReadBoolean();
                    break;
                case 12:
                    obj.marketBuildingIconYOffset = ReadFloat(reader);
                    break;
                case 13:
                    obj.cardDetailsIcon = reader.ReadString();
                    break;
                case 14:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.tags = list.ToArray();
                    break;
                }
                case 15:
                    obj.helpDialog = reader.ReadString();
                    break;
                case 16:
                    obj.useBuildingLevelForLocId = reader.ReadBoolean();
                    break;
                // A string here, while the train station reader takes field 21 as an int32. A
                // payload of one type cannot be read with the other's reader.
                case 21:
                    obj.aspirationDisplayContainerName = reader.ReadString();
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads a weighted table entry. The object returned may be a task or a reward instance rather
    /// than a plain table, depending on which nested field was present last.
    /// </summary>
    private static ProtoGuildWeightedTable ReadProtoGuildWeightedTable(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoGuildWeightedTable();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 185:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj = ReadProtoGuildWeightedTable(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                // Fields 186 and 188 use the same numbers that the task and reward readers check
                // for their own nested copies. The same number therefore selects the same concrete
                // reader at either level.
                case 186:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // This assigns a ProtoGuildEventTask to a ProtoGuildWeightedTable variable.
                    // That compiles only because the task type converts to the table type, so
                    // callers may receive a task typed as the table.
                    obj = ReadProtoGuildEventTask(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 188:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The same conversion applies to ProtoGuildEventReward. Whatever was read
                    // before, including weight, is dropped with the old object.
                    obj = ReadProtoGuildEventReward(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    // Field 1 is weight in this reader and in both derived readers. A weight
                    // written after a 186 or 188 sub-item lands on the task or reward that
                    // replaced obj.
                    obj.weight = reader.ReadInt32();
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads a guild event task. Field 1 matches the weight of the weighted table reader, so the
    /// same weight number works at either level.
    /// </summary>
    private static ProtoGuildEventTask ReadProtoGuildEventTask(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoGuildEventTask();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 186:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested task replaces obj, which discards any weight, duration, points or
                    // goal task read earlier in this body.
                    obj = ReadProtoGuildEventTask(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    obj.weight = reader.ReadInt32();
                    break;
                case 2:
                    // Seconds as an int32. For example, 86400 is one day, and the largest value is
                    // 2,147,483,647.
                    obj.durationSeconds = reader.ReadInt32();
                    break;
                case 3:
                    obj.points = reader.ReadInt32();
                    break;
                case 4:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // A single nested goal task, not a list. A repeated field 4 leaves only the
                    // last one.
                    obj.goalTask = ReadProtoGoalTask(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads a guild event tier, whose only data is its list of reward thresholds.
    /// </summary>
    private static ProtoGuildEventTier ReadProtoGuildEventTier(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoGuildEventTier();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 187:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj = ReadProtoGuildEventTier(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                {
                    var list = new System.Collections.Generic.List<int>();
                    var field = reader.FieldNumber;
                    do
                    {
                        // Each threshold is a separate varint entry with field number 1, and a
                        // consecutive run keeps its order in rewardThreshold. For example, three
                        // entries 100, 250, 500 give an array of length 3 in that order.
                        list.Add(reader.ReadInt32());
                    } while (reader.TryReadFieldHeader(field));
                    obj.rewardThreshold = list.ToArray();
                    break;
                }
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads a guild event reward: a weight and one item amount.
    /// </summary>
    private static ProtoGuildEventReward ReadProtoGuildEventReward(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoGuildEventReward();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 188:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj = ReadProtoGuildEventReward(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    obj.weight = reader.ReadInt32();
                    break;
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // A single item amount. If field 2 repeats, the last sub-message wins.
                    obj.itemAmount = ReadProtoItemAmount(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads the city project data tables. Fields 6 to 8 have no case and are skipped.
    /// </summary>
    private static ProtoCityProjectDataTables ReadProtoCityProjectDataTables(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoCityProjectDataTables();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 189:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj = ReadProtoCityProjectDataTables(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Fields 1, 2, 3 and 11 share ReadProtoLevelToValueMapping, and only the field
                    // number decides which table the mapping fills.
                    obj.inventoryMagnetismTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj.eventHeartRewardTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 3:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj.eventXPRewardTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 4:
                {
                    // Each key/value pair is its own sub-message framed by a token. The dictionary
                    // fields below are read without a token.
                    var list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<float, float>>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadKeyValuePair_Single_Single_(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.rewardTiltingChart = list.ToArray();
                    break;
                }
                case 5:
                    // No sub-item is opened around this call, so
                    // ReadDictionary_ProtoItemTier_Single_ receives the reader positioned at this
                    // field and must consume all of it. Otherwise the loop would read its next
                    // header from inside the entry.
                    obj.itemTierMultipliersTable = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 9:
                    // Fields 5, 9, 10, 13 and 18 all use the same dictionary reader. Each
                    // assignment replaces the whole property with the value that reader returns.
                    obj.gimmeChanceTable = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 10:
                    obj.gimmeChanceTableTimed = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 11:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj.drainerCoinRewardTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 12:
                {
                    var list = new System.Collections.Generic.List<ProtoCityProjectDataTableRow>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoCityProjectDataTableRow(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.dataTableRows = list.ToArray();
                    break;
                }
                case 13:
                    obj.proTiersBaseLoad = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 14:
                    // Fields 14 to 17 are floats read through ReadFloat, and field 19 is a
                    // boolean. A nonzero varint reads as true.
                    obj.experimentEventsDifficulty = ReadFloat(reader);
                    break;
                case 15:
                    obj.experimentEventsPushbackFrequency = ReadFloat(reader);
                    break;
                case 16:
                    obj.experimentEventsTimedTime = ReadFloat(reader);
                    break;
                case 17:
                    obj.experimentEventsDaysBetweenNotif = ReadFloat(reader);
                    break;
                case 18:
                    obj.proTiersStackModifiers = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 19:
                    obj.experimentEventsUseCooldown = reader.ReadBoolean();
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads a notification definition: a list of type strings, a local flag and a localization
    /// key.
    /// </summary>
    private static ProtoNotif ReadProtoNotif(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoNotif();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 190:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj = ReadProtoNotif(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    // Only the last consecutive run of field 1 ends up in notifTypes.
                    obj.notifTypes = list.ToArray();
                    break;
                }
                case 2:
                    obj.isLocal = reader.ReadBoolean();
                    break;
                case 3:
                    obj.locKey = reader.ReadString();
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Reads a link definition. Every field is a plain string and is stored exactly as read, and
    /// fields 1 to 12 each overwrite on repeat.
    /// </summary>
    private static ProtoLink ReadProtoLink(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoLink();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 191:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj = ReadProtoLink(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    obj.type = reader.ReadString();
                    break;
                case 2:
                    obj.package = reader.ReadString();
                    break;
                case 3:
                    obj.appUrl = reader.ReadString();
                    break;
                case 4:
                    obj.webUrl = reader.ReadString();
                    break;
                case 5:
                    obj.zrtPackageKey = reader.ReadString();
                    break;
                case 6:
                    obj.zrtAppUrlKey = reader.ReadString();
                    break;
                case 7:
                    obj.zrtWebUrlKey = reader.ReadString();
                    break;
                case 8:
                    obj.locKey = reader.ReadString();
                    break;
                case 9:
                    obj.icon = reader.ReadString();
                    break;
                case 10:
                    obj.stat = reader.ReadString();
                    break;
                case 11:
                    obj.iconUrl = reader.ReadString();
                    break;
                case 12:
                    obj.locKeySubText = reader.ReadString();
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// The normal, pushback and timed readers give fields 2 and 4 to 19 the same meaning. Only the
    /// pushback reader has field 1, and none of them reads field 3, so those are skipped here.
    /// </summary>
    private static ProtoNormalCityProject ReadProtoNormalCityProject(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoNormalCityProject();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 192:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested normal project replaces obj, and fields read earlier in this body
                    // are dropped.
                    obj = ReadProtoNormalCityProject(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 2:
                    obj.iconName = reader.ReadString();
                    break;
                case 4:
                    obj.inProgressPrefab = reader.ReadString();
                    break;
                case 5:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingIds = list.ToArray();
                    break;
                }
                case 6:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingGroups = list.ToArray();
                    break;
                }
                case 7:
                {
                    var list = new System.Collections.Generic.List<ProtoItemAmount>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    // Fields 7 and 8 carry the same element type through the same reader. Only the
                    // field number decides whether an item amount counts as a definite or a
                    // variable cost.
                    obj.projectDefiniteCosts = list.ToArray();
                    break;
                }
                case 8:
                {
                    var list = new System.Collections.Generic.List<ProtoItemAmount>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.projectVariableCosts = list.ToArray();
                    break;
                }
                case 9:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.rewardItems = list.ToArray();
                    break;
                }
                case 10:
                    // Seconds as an int32. For example, 3600 is one hour.
                    obj.timeInSeconds = reader.ReadInt32();
                    break;
                case 11:
                    obj.numberOfStreetTilesNeeded = reader.ReadInt32();
                    break;
                case 12:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // One expression sub-message, not a list. A repeated field 12 keeps only the
                    // last expression.
                    obj.unlockPreReqs = ReadProtoExpression(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 13:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.exclusiveTags = list.ToArray();
                    break;
                }
                case 14:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.cooldownTags = list.ToArray();
                    break;
                }
                case 15:
                    // Also in seconds, stored separately from timeInSeconds.
                    obj.cooldownTimeSeconds = reader.ReadInt32();
                    break;
                case 16:
                    obj.pickStyle = reader.ReadString();
                    break;
                case 17:
                {
                    var list = new System.Collections.Generic.List<ProtoSetpieceAnimation>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        // Each setpiece animation is framed by its own token inside the run.
                        list.Add(ReadProtoSetpieceAnimation(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.setpieceAnimations = list.ToArray();
                    break;
                }
                case 18:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingTags = list.ToArray();
                    break;
                }
                case 19:
                    // Read without opening a sub-item, as a single value through this class's
                    // helper.
                    obj.category = ReadCityProjectCategory(reader);
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Same field layout as the normal project reader, plus field 1 for the pushback type.
    /// </summary>
    private static ProtoPushbackCityProject ReadProtoPushbackCityProject(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoPushbackCityProject();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 193:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested pushback project replaces obj, including any pushbackType read
                    // before it.
                    obj = ReadProtoPushbackCityProject(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    // Field 1 exists only in this reader; the normal and timed readers skip it.
                    // Like category, it is read without a sub-item.
                    obj.pushbackType = ReadPushbackType(reader);
                    break;
                case 2:
                    obj.iconName = reader.ReadString();
                    break;
                case 4:
                    obj.inProgressPrefab = reader.ReadString();
                    break;
                case 5:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingIds = list.ToArray();
                    break;
                }
                case 6:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingGroups = list.ToArray();
                    break;
                }
                case 7:
                {
                    var list = new System.Collections.Generic.List<ProtoItemAmount>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.projectDefiniteCosts = list.ToArray();
                    break;
                }
                case 8:
                {
                    var list = new System.Collections.Generic.List<ProtoItemAmount>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.projectVariableCosts = list.ToArray();
                    break;
                }
                case 9:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.rewardItems = list.ToArray();
                    break;
                }
                case 10:
                    obj.timeInSeconds = reader.ReadInt32();
                    break;
                case 11:
                    obj.numberOfStreetTilesNeeded = reader.ReadInt32();
                    break;
                case 12:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj.unlockPreReqs = ReadProtoExpression(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 13:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.exclusiveTags = list.ToArray();
                    break;
                }
                case 14:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.cooldownTags = list.ToArray();
                    break;
                }
                case 15:
                    obj.cooldownTimeSeconds = reader.ReadInt32();
                    break;
                case 16:
                    obj.pickStyle = reader.ReadString();
                    break;
                case 17:
                {
                    var list = new System.Collections.Generic.List<ProtoSetpieceAnimation>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoSetpieceAnimation(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.setpieceAnimations = list.ToArray();
                    break;
                }
                case 18:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingTags = list.ToArray();
                    break;
                }
                case 19:
                    obj.category = ReadCityProjectCategory(reader);
                    break;
            }
        }

        return obj;
    }

    /// <summary>
    /// Same field layout as the normal project reader, under its own self-typed field number 194.
    /// </summary>
    private static ProtoTimedCityProject ReadProtoTimedCityProject(ProtoBuf.ProtoReader reader)
    {
        var obj = new ProtoTimedCityProject();
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                default:
                    reader.SkipField();
                    break;
                case 194:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested timed project replaces obj, and fields read earlier in this body
                    // are dropped.
                    obj = ReadProtoTimedCityProject(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 2:
                    obj.iconName = reader.ReadString();
                    break;
                case 4:
                    obj.inProgressPrefab = reader.ReadString();
                    break;
                case 5:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingIds = list.ToArray();
                    break;
                }
                case 6:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingGroups = list.ToArray();
                    break;
                }
                case 7:
                {
                    var list = new System.Collections.Generic.List<ProtoItemAmount>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.projectDefiniteCosts = list.ToArray();
                    break;
                }
                case 8:
                {
                    var list = new System.Collections.Generic.List<ProtoItemAmount>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.projectVariableCosts = list.ToArray();
                    break;
                }
                case 9:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.rewardItems = list.ToArray();
                    break;
                }
                case 10:
                    // Seconds as an int32, read the same way as in the normal and pushback
                    // readers.
                    obj.timeInSeconds = reader.ReadInt32();
                    break;
                case 11:
                    obj.numberOfStreetTilesNeeded = reader.ReadInt32();
                    break;
                case 12:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    obj.unlockPreReqs = ReadProtoExpression(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 13:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.exclusiveTags = list.ToArray();
                    break;
                }
                case 14:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.cooldownTags = list.ToArray();
                    break;
                }
                case 15:
                    obj.cooldownTimeSeconds = reader.ReadInt32();
                    break;
                case 16:
                    obj.pickStyle = reader.ReadString();
                    break;
                case 17:
                {
                    var list = new System.Collections.Generic.List<ProtoSetpieceAnimation>();
                    var field = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        list.Add(ReadProtoSetpieceAnimation(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(field));
                    obj.setpieceAnimations = list.ToArray();
                    break;
                }
                case 18:
                {
                    var list = new System.Collections.Generic.List<string>();
                    var field = reader.FieldNumber;
                    do
                    {
                        list.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(field));
                    obj.targetBuildingTags = list.ToArray();
                    break;
                }
                case 19:
                    obj.category = ReadCityProjectCategory(reader);
                    break;
            }
        }

        return obj;
    }
}
