public partial class SVProtoSerializer2 : ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Builds a ProtoTrainStation by reading field headers until ReadFieldHeader returns zero,
    /// which marks the end of the message or of the enclosing sub-item. Fields that never appear
    /// keep whatever the constructor set. A scalar field that appears more than once keeps the last
    /// value read, because each case simply assigns.
    /// </summary>
    private static ProtoTrainStation ReadProtoTrainStation(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoTrainStation();
        int fieldNumber;
        // The header number picks the case. The value after the header is still unread when the
        // switch runs, so every case must consume exactly that one value, or the next
        // ReadFieldHeader would start in the middle of a payload.
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                // Field numbers with no case, such as 3, 4, 5 or 9 here, are skipped along with
                // their payload so the reader stays lined up on the next header. Placing default
                // first changes nothing, because C# matches case labels regardless of their order.
                default:
                    reader.SkipField();
                    break;
                // Field 182 carries a whole ProtoTrainStation as a nested message, read by calling
                // this same method recursively.
                case 182:
                {
                    // StartSubItem limits the reader to the nested message's length, so the
                    // recursive header loop stops at the nested end instead of running on into the
                    // outer fields. The token it returns must be handed back to EndSubItem.
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested message is read into a fresh object that replaces result. Values
                    // read from earlier fields of this message are dropped, and fields that follow
                    // the sub-item are written onto the replacement. A second field 182 replaces
                    // it again.
                    result = ReadProtoTrainStation(reader);
                    // EndSubItem with the matching token returns the reader to the outer message's
                    // bounds. Without it, the outer loop would keep running under the inner limit
                    // and stop early.
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    result.prefab = reader.ReadString();
                    break;
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The investment data is a nested message read within its own sub-item bounds.
                    // If field 2 appears twice, the second object replaces the first rather than
                    // merging with it.
                    result.investmentData = ReadProtoInvestment(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 6:
                    result.marketCategoryId = reader.ReadString();
                    break;
                case 7:
                    result.marketPriority = reader.ReadInt32();
                    break;
                case 8:
                {
                    var items = new System.Collections.Generic.List<ProtoPlusCapPreReq>();
                    // FieldNumber is the header just read, 8 in this case. The loop keeps taking
                    // entries only while the following header carries that same number.
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        // Each prerequisite is its own length-delimited message, so every entry
                        // gets its own StartSubItem and EndSubItem pair.
                        items.Add(ReadProtoPlusCapPreReq(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    // Each run of consecutive entries builds a fresh array. For the sequence 8, 8,
                    // 10, 8, the second run assigns a one-element array over the first two-element
                    // one, so only the last prerequisite survives.
                    result.capPreReqs = items.ToArray();
                    break;
                }
                case 10:
                    result.peepSpawnCount = reader.ReadInt32();
                    break;
                case 11:
                    // ReadBoolean decodes the varint payload, so any nonzero value becomes true.
                    result.storable = reader.ReadBoolean();
                    break;
                case 12:
                    result.marketBuildingIconYOffset = ReadFloat(reader);
                    break;
                case 13:
                    result.cardDetailsIcon = reader.ReadString();
                    break;
                case 14:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        // Strings repeat as separate headers. For field 14 entries "a" and "b" in
                        // a row, tags becomes ["a", "b"]. A later field 14 after some other field
                        // would replace it with a new array.
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.tags = items.ToArray();
                    break;
                }
                case 15:
                    result.helpDialog = reader.ReadString();
                    break;
                case 16:
                    result.useBuildingLevelForLocId = reader.ReadBoolean();
                    break;
                case 21:
                    // In this reader, field 21 is an int level. The gateway reader uses the same
                    // number for a string, so the two message layouts cannot be read with each
                    // other's reader.
                    result.level = reader.ReadInt32();
                    break;
                case 22:
                    result.nextLevelId = reader.ReadString();
                    break;
                case 23:
                    result.upgradeSound = reader.ReadString();
                    break;
                case 102:
                    // Field 102 has a case only in the station reader. The gateway reader sends
                    // the same number to default and skips it.
                    result.maxVisitActions = reader.ReadInt32();
                    break;
            }
        }

        // The object returned is either the one created at the top or the last replacement
        // produced by a field 182 sub-item.
        return result;
    }

    /// <summary>
    /// Reads a ProtoFranchiseLeague from four plain fields and a self-typed field 183, using the
    /// same header loop and the same replace-on-nested rule as the station reader.
    /// </summary>
    private static ProtoFranchiseLeague ReadProtoFranchiseLeague(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoFranchiseLeague();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 183:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // As with the other self-typed fields, the nested league replaces result, and
                    // fields 1 to 4 read before it are lost.
                    result = ReadProtoFranchiseLeague(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    result.icon = reader.ReadString();
                    break;
                case 2:
                    result.previousLeagueId = reader.ReadString();
                    break;
                case 3:
                    result.nextLeagueId = reader.ReadString();
                    break;
                case 4:
                    // bonusVisitGoods is a plain varint read. A repeated field 4 keeps its last
                    // value.
                    result.bonusVisitGoods = reader.ReadInt32();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoGateway with the same loop. Fields 1 through 16 have the same numbers, types
    /// and target names as the station reader. The two differ at field 21 and above: here 21 is a
    /// string, and there are no cases for 22, 23 or 102.
    /// </summary>
    private static ProtoGateway ReadProtoGateway(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoGateway();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 184:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested gateway replaces result, so only fields that come after this
                    // sub-item survive on the returned object.
                    result = ReadProtoGateway(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    result.prefab = reader.ReadString();
                    break;
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Each gateway gets its own investment object read from the nested message,
                    // and a second field 2 replaces it.
                    result.investmentData = ReadProtoInvestment(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 6:
                    result.marketCategoryId = reader.ReadString();
                    break;
                case 7:
                    result.marketPriority = reader.ReadInt32();
                    break;
                case 8:
                {
                    var items = new System.Collections.Generic.List<ProtoPlusCapPreReq>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoPlusCapPreReq(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.capPreReqs = items.ToArray();
                    break;
                }
                case 10:
                    result.peepSpawnCount = reader.ReadInt32();
                    break;
                case 11:
                    result.storable = reader.ReadBoolean();
                    break;
                case 12:
                    result.marketBuildingIconYOffset = ReadFloat(reader);
                    break;
                case 13:
                    result.cardDetailsIcon = reader.ReadString();
                    break;
                case 14:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        // Same repeated-string pattern as the station tags. Only the last
                        // uninterrupted run of field 14 survives in tags.
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.tags = items.ToArray();
                    break;
                }
                case 15:
                    result.helpDialog = reader.ReadString();
                    break;
                case 16:
                    result.useBuildingLevelForLocId = reader.ReadBoolean();
                    break;
                case 21:
                    // Field 21 is read as a string here. Data written with the station layout,
                    // where 21 is an int, would be read with the wrong wire expectations.
                    result.aspirationDisplayContainerName = reader.ReadString();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a weighted table whose only own field is weight. Fields 186 and 188 substitute a task
    /// or a reward read by their own readers, so the returned object can be a ProtoGuildEventTask
    /// or a ProtoGuildEventReward even though the declared type is ProtoGuildWeightedTable. Those
    /// assignments compile only because both types convert implicitly to ProtoGuildWeightedTable.
    /// </summary>
    private static ProtoGuildWeightedTable ReadProtoGuildWeightedTable(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoGuildWeightedTable();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 185:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Field 185 nests another plain weighted table, which replaces result in the
                    // same way as the other self-typed fields.
                    result = ReadProtoGuildWeightedTable(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 186:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The task reader consumes everything up to the end of the 186 sub-item,
                    // including its own duration, points and goal task. For the sequence weight 5
                    // then 186 containing weight 3 and duration 60, the returned object is a task
                    // with weight 3 and duration 60, and the 5 is lost.
                    result = ReadProtoGuildEventTask(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 188:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Field 188 swaps in a reward read by ReadProtoGuildEventReward, which carries
                    // weight and an item amount. Anything read earlier in this table body is
                    // dropped.
                    result = ReadProtoGuildEventReward(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    // Field 1 is weight in this reader and in both derived readers. A weight
                    // written after a 186 or 188 sub-item lands on the task or reward that
                    // replaced result.
                    result.weight = reader.ReadInt32();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoGuildEventTask from weight, duration, points and one nested goal task. Field
    /// 186 recurses into another task. Fields 185 and 188 have no case here, so inside a task body
    /// they are skipped rather than turning the result into a table or a reward.
    /// </summary>
    private static ProtoGuildEventTask ReadProtoGuildEventTask(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoGuildEventTask();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 186:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested task replaces result, which discards any weight, duration, points or
                    // goal task read earlier in this body.
                    result = ReadProtoGuildEventTask(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    // Field 1 is weight, the same number the table reader uses. A task read
                    // through field 186 of a table therefore fills the same weight slot.
                    result.weight = reader.ReadInt32();
                    break;
                case 2:
                    result.durationSeconds = reader.ReadInt32();
                    break;
                case 3:
                    result.points = reader.ReadInt32();
                    break;
                case 4:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The goal task is read by ReadProtoGoalTask inside its own sub-item bounds. A
                    // second field 4 replaces the first goal task.
                    result.goalTask = ReadProtoGoalTask(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoGuildEventTier, whose only own field is a repeated int list, plus a self-typed
    /// field 187 that replaces the whole result. The weighted-table reader has no case for 187 and
    /// skips it.
    /// </summary>
    private static ProtoGuildEventTier ReadProtoGuildEventTier(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoGuildEventTier();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 187:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result = ReadProtoGuildEventTier(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                {
                    var items = new System.Collections.Generic.List<int>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        // Each threshold arrives under its own field 1 header and is read as one
                        // varint. The entries 10, 20 and 30 in a row yield rewardThreshold [10,
                        // 20, 30], and a later, separate run of field 1 replaces that array.
                        items.Add(reader.ReadInt32());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.rewardThreshold = items.ToArray();
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoGuildEventReward: weight under field 1 and a nested item amount under field 2.
    /// Field 188 recurses into another reward that replaces the result.
    /// </summary>
    private static ProtoGuildEventReward ReadProtoGuildEventReward(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoGuildEventReward();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 188:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result = ReadProtoGuildEventReward(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    result.weight = reader.ReadInt32();
                    break;
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Only one item amount is kept. A second field 2 overwrites the first instead
                    // of adding to a list.
                    result.itemAmount = ReadProtoItemAmount(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads the project data tables. Four of the fields are nested level-to-value mappings, one is
    /// a list of float pairs, five are dictionaries keyed by ProtoItemTier, one is a row list, four
    /// are floats and one is a bool. Field 189 swaps in a nested copy of the whole table set,
    /// dropping everything read before it.
    /// </summary>
    private static ProtoCityProjectDataTables ReadProtoCityProjectDataTables(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoCityProjectDataTables();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 189:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result = ReadProtoCityProjectDataTables(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Fields 1, 2, 3 and 11 all use ReadProtoLevelToValueMapping, each inside its
                    // own sub-item bounds. Only the target member differs between them.
                    result.inventoryMagnetismTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 2:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result.eventHeartRewardTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 3:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result.eventXPRewardTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 4:
                {
                    var items = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<float, float>>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        // Every float pair is its own nested message, so the bounds are opened and
                        // closed once per entry before the next matching header is tried.
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadKeyValuePair_Single_Single_(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    // The pairs keep their wire order in the array. A second, separate run of
                    // field 4 replaces the chart instead of appending to it.
                    result.rewardTiltingChart = items.ToArray();
                    break;
                }
                case 5:
                    // No sub-item is opened around this call, so the helper starts right after the
                    // field 5 header. Fields 5, 9, 10, 13 and 18 go through the same helper, and
                    // each assignment replaces whatever dictionary that member held before.
                    result.itemTierMultipliersTable = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 9:
                    result.gimmeChanceTable = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 10:
                    result.gimmeChanceTableTimed = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 11:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result.drainerCoinRewardTable = ReadProtoLevelToValueMapping(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 12:
                {
                    var items = new System.Collections.Generic.List<ProtoCityProjectDataTableRow>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        // Rows are nested messages read one per field 12 header. A run ends at the
                        // first header with a different number.
                        items.Add(ReadProtoCityProjectDataTableRow(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.dataTableRows = items.ToArray();
                    break;
                }
                case 13:
                    result.proTiersBaseLoad = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 14:
                    // Fields 14 through 17 are single floats read through the same ReadFloat
                    // helper that the station and gateway readers use for their icon offset.
                    result.experimentEventsDifficulty = ReadFloat(reader);
                    break;
                case 15:
                    result.experimentEventsPushbackFrequency = ReadFloat(reader);
                    break;
                case 16:
                    result.experimentEventsTimedTime = ReadFloat(reader);
                    break;
                case 17:
                    result.experimentEventsDaysBetweenNotif = ReadFloat(reader);
                    break;
                case 18:
                    result.proTiersStackModifiers = ReadDictionary_ProtoItemTier_Single_(reader);
                    break;
                case 19:
                    // The only bool among the tables. As with the other ReadBoolean calls, any
                    // nonzero varint reads as true.
                    result.experimentEventsUseCooldown = reader.ReadBoolean();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoNotif from a repeated string list, a bool and a string, with field 190
    /// replacing the result by a nested notif.
    /// </summary>
    private static ProtoNotif ReadProtoNotif(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoNotif();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 190:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result = ReadProtoNotif(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        // Consecutive field 1 headers build notifTypes in wire order. The first
                        // non-matching header ends the run and goes back to the outer loop.
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.notifTypes = items.ToArray();
                    break;
                }
                case 2:
                    result.isLocal = reader.ReadBoolean();
                    break;
                case 3:
                    result.locKey = reader.ReadString();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoLink in which all twelve own fields, 1 through 12, are single strings. A
    /// repeated number keeps its last value, and field 191 replaces the whole link with a nested
    /// one.
    /// </summary>
    private static ProtoLink ReadProtoLink(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoLink();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 191:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    result = ReadProtoLink(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    result.type = reader.ReadString();
                    break;
                case 2:
                    result.package = reader.ReadString();
                    break;
                case 3:
                    result.appUrl = reader.ReadString();
                    break;
                case 4:
                    result.webUrl = reader.ReadString();
                    break;
                case 5:
                    result.zrtPackageKey = reader.ReadString();
                    break;
                case 6:
                    result.zrtAppUrlKey = reader.ReadString();
                    break;
                case 7:
                    result.zrtWebUrlKey = reader.ReadString();
                    break;
                case 8:
                    result.locKey = reader.ReadString();
                    break;
                case 9:
                    result.icon = reader.ReadString();
                    break;
                case 10:
                    result.stat = reader.ReadString();
                    break;
                case 11:
                    result.iconUrl = reader.ReadString();
                    break;
                case 12:
                    result.locKeySubText = reader.ReadString();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoNormalCityProject. Its fields 2 and 4 through 19 match the pushback and timed
    /// readers number for number and type for type. There is no case for 1 or 3, so a field 1 that
    /// the pushback reader treats as pushbackType is skipped here.
    /// </summary>
    private static ProtoNormalCityProject ReadProtoNormalCityProject(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoNormalCityProject();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 192:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested normal project replaces result, and fields read earlier in this body
                    // are dropped.
                    result = ReadProtoNormalCityProject(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 2:
                    result.iconName = reader.ReadString();
                    break;
                case 4:
                    result.inProgressPrefab = reader.ReadString();
                    break;
                case 5:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        // Field 5 is one of six repeated string lists in this reader, along with
                        // 6, 9, 13, 14 and 18. Each uses the same pattern: target ids "a" and "b"
                        // in a row give ["a", "b"].
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingIds = items.ToArray();
                    break;
                }
                case 6:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingGroups = items.ToArray();
                    break;
                }
                case 7:
                {
                    var items = new System.Collections.Generic.List<ProtoItemAmount>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        // Definite costs under field 7 and variable costs under field 8 use the
                        // same ProtoItemAmount reader. Only the field number decides which array
                        // the entries land in.
                        items.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.projectDefiniteCosts = items.ToArray();
                    break;
                }
                case 8:
                {
                    var items = new System.Collections.Generic.List<ProtoItemAmount>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.projectVariableCosts = items.ToArray();
                    break;
                }
                case 9:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.rewardItems = items.ToArray();
                    break;
                }
                case 10:
                    result.timeInSeconds = reader.ReadInt32();
                    break;
                case 11:
                    result.numberOfStreetTilesNeeded = reader.ReadInt32();
                    break;
                case 12:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // unlockPreReqs holds one nested expression, not a list. A second field 12
                    // replaces it.
                    result.unlockPreReqs = ReadProtoExpression(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 13:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.exclusiveTags = items.ToArray();
                    break;
                }
                case 14:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.cooldownTags = items.ToArray();
                    break;
                }
                case 15:
                    result.cooldownTimeSeconds = reader.ReadInt32();
                    break;
                case 16:
                    result.pickStyle = reader.ReadString();
                    break;
                case 17:
                {
                    var items = new System.Collections.Generic.List<ProtoSetpieceAnimation>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        // Each setpiece animation is its own nested message with its own sub-item
                        // bounds.
                        items.Add(ReadProtoSetpieceAnimation(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.setpieceAnimations = items.ToArray();
                    break;
                }
                case 18:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingTags = items.ToArray();
                    break;
                }
                case 19:
                    // category is read straight from the field 19 payload by
                    // ReadCityProjectCategory, with no sub-item opened here.
                    result.category = ReadCityProjectCategory(reader);
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoPushbackCityProject with the same fields as the normal project reader plus
    /// field 1, pushbackType, and with 193 as its self-typed field.
    /// </summary>
    private static ProtoPushbackCityProject ReadProtoPushbackCityProject(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoPushbackCityProject();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 193:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested pushback project replaces result, including any pushbackType read
                    // before it.
                    result = ReadProtoPushbackCityProject(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 1:
                    // pushbackType is read directly from the field 1 payload by ReadPushbackType,
                    // with no sub-item.
                    result.pushbackType = ReadPushbackType(reader);
                    break;
                case 2:
                    result.iconName = reader.ReadString();
                    break;
                case 4:
                    result.inProgressPrefab = reader.ReadString();
                    break;
                case 5:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingIds = items.ToArray();
                    break;
                }
                case 6:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingGroups = items.ToArray();
                    break;
                }
                case 7:
                {
                    var items = new System.Collections.Generic.List<ProtoItemAmount>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    // Each uninterrupted run of field 7 builds a new array. For the sequence 7, 7,
                    // 8, 7, projectDefiniteCosts ends up holding only the last cost.
                    result.projectDefiniteCosts = items.ToArray();
                    break;
                }
                case 8:
                {
                    var items = new System.Collections.Generic.List<ProtoItemAmount>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.projectVariableCosts = items.ToArray();
                    break;
                }
                case 9:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.rewardItems = items.ToArray();
                    break;
                }
                case 10:
                    result.timeInSeconds = reader.ReadInt32();
                    break;
                case 11:
                    result.numberOfStreetTilesNeeded = reader.ReadInt32();
                    break;
                case 12:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The prerequisite expression is read inside its own bounds so that its inner
                    // headers are not confused with this project's fields.
                    result.unlockPreReqs = ReadProtoExpression(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 13:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.exclusiveTags = items.ToArray();
                    break;
                }
                case 14:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.cooldownTags = items.ToArray();
                    break;
                }
                case 15:
                    result.cooldownTimeSeconds = reader.ReadInt32();
                    break;
                case 16:
                    result.pickStyle = reader.ReadString();
                    break;
                case 17:
                {
                    var items = new System.Collections.Generic.List<ProtoSetpieceAnimation>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoSetpieceAnimation(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.setpieceAnimations = items.ToArray();
                    break;
                }
                case 18:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingTags = items.ToArray();
                    break;
                }
                case 19:
                    // As in the normal reader, a repeated field 19 keeps the last category read.
                    result.category = ReadCityProjectCategory(reader);
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a ProtoTimedCityProject. Its fields and types match the normal project reader exactly.
    /// Only the self-typed field number, 194, and the result type differ.
    /// </summary>
    private static ProtoTimedCityProject ReadProtoTimedCityProject(ProtoBuf.ProtoReader reader)
    {
        var result = new ProtoTimedCityProject();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                default:
                    reader.SkipField();
                    break;
                case 194:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // The nested timed project replaces result, and fields read earlier in this body
                    // are dropped.
                    result = ReadProtoTimedCityProject(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 2:
                    result.iconName = reader.ReadString();
                    break;
                case 4:
                    result.inProgressPrefab = reader.ReadString();
                    break;
                case 5:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    // Consecutive field 5 entries become targetBuildingIds. A later, separate run
                    // of field 5 replaces the array.
                    result.targetBuildingIds = items.ToArray();
                    break;
                }
                case 6:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingGroups = items.ToArray();
                    break;
                }
                case 7:
                {
                    var items = new System.Collections.Generic.List<ProtoItemAmount>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.projectDefiniteCosts = items.ToArray();
                    break;
                }
                case 8:
                {
                    var items = new System.Collections.Generic.List<ProtoItemAmount>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoItemAmount(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.projectVariableCosts = items.ToArray();
                    break;
                }
                case 9:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.rewardItems = items.ToArray();
                    break;
                }
                case 10:
                    result.timeInSeconds = reader.ReadInt32();
                    break;
                case 11:
                    result.numberOfStreetTilesNeeded = reader.ReadInt32();
                    break;
                case 12:
                {
                    var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Same single nested expression as in the other project readers. The last
                    // field 12 wins.
                    result.unlockPreReqs = ReadProtoExpression(reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    break;
                }
                case 13:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.exclusiveTags = items.ToArray();
                    break;
                }
                case 14:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.cooldownTags = items.ToArray();
                    break;
                }
                case 15:
                    result.cooldownTimeSeconds = reader.ReadInt32();
                    break;
                case 16:
                    result.pickStyle = reader.ReadString();
                    break;
                case 17:
                {
                    var items = new System.Collections.Generic.List<ProtoSetpieceAnimation>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        var token = ProtoBuf.ProtoReader.StartSubItem(reader);
                        items.Add(ReadProtoSetpieceAnimation(reader));
                        ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.setpieceAnimations = items.ToArray();
                    break;
                }
                case 18:
                {
                    var items = new System.Collections.Generic.List<string>();
                    var expectedField = reader.FieldNumber;
                    do
                    {
                        items.Add(reader.ReadString());
                    } while (reader.TryReadFieldHeader(expectedField));
                    result.targetBuildingTags = items.ToArray();
                    break;
                }
                case 19:
                    // The last case read. The method returns result unchanged once ReadFieldHeader
                    // reports the end of the message.
                    result.category = ReadCityProjectCategory(reader);
                    break;
            }
        }

        return result;
    }
}
