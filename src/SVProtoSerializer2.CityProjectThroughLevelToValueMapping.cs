/*
 * Turns protobuf-net wire data into city-project, inventory, building, mastery, setpiece-animation
 * and level-mapping objects, with one static reader per type. Every reader builds a fresh
 * instance, pulls field headers from the shared ProtoReader until it gets zero, assigns the
 * matching member and skips numbers it does not know. Nested messages are read between
 * StartSubItem and EndSubItem, so one reader can call another, or itself, while the reader's
 * position and length limit stay in step. Field numbers from 168 upward carry a whole nested
 * message that replaces the instance being built. Repeated members are gathered from consecutive
 * entries into arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;

public partial class SVProtoSerializer2 : TypeModel {
    /// <summary>
    /// Reads one ProtoCityProject message up to the end of the current sub-item or input. Members
    /// absent from the data keep whatever the constructor gives them, and the returned object can
    /// be a different instance from the one created here.
    /// </summary>
    private static ProtoCityProject ReadProtoCityProject(ProtoReader reader) {
        ProtoCityProject result = new ProtoCityProject();
        int fieldNumber;
        // ReadFieldHeader returns zero at the end of the bounded sub-message or of the input,
        // which ends the loop. The header it consumes sets the field number and wire type that the
        // following Read call relies on.
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                // Unknown field numbers are skipped according to their wire type, so data that
                // carries extra members still loads and only those members are ignored.
                default:
                    reader.SkipField();
                    break;
                // Fields 192 to 195 each hold a nested message for a more specific project kind,
                // and that reader's return value replaces result. Any shared member set on the old
                // instance before this point is dropped, so the data must put this field ahead of
                // fields 2 to 19, which then land on the new object. As a worked tag, field 192
                // with the length-delimited wire type is 192*8+2 = 1538, encoded as the varint
                // bytes 0x82 0x0C.
                case 192: {
                        // StartSubItem reads the length prefix and limits the reader to that many
                        // bytes, so the nested reader's header loop reaches zero at the nested
                        // message's end instead of running into outer fields. EndSubItem must
                        // follow with the same token to restore the outer limit before this loop
                        // reads its next header.
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoNormalCityProject(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                // Same replacement pattern as field 192: the nested reader's result must be
                // assignable to ProtoCityProject, and it becomes the object that later fields fill
                // in.
                case 193: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoPushbackCityProject(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 194: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoTimedCityProject(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 195: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoDrainerCityProject(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                // Field 168 nests another ProtoCityProject and reads it with this same method. The
                // inner result, including any subtype that its own fields 192 to 195 select,
                // replaces result.
                case 168: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoCityProject(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                // iconName and inProgressPrefab are single strings, so a repeated header for
                // either simply overwrites the earlier value.
                case 2:
                    result.iconName = reader.ReadString();
                    break;
                case 4:
                    result.inProgressPrefab = reader.ReadString();
                    break;
                // Repeated strings arrive as one entry per header. For example, entries a and b
                // for field 5 followed by field 6: the outer loop consumes the first field-5
                // header and ReadString returns a. TryReadFieldHeader(5) then sees and consumes
                // the second field-5 header, and b is read. Next it sees field 6, returns false
                // without consuming it, and the outer loop picks up field 6.
                case 5: {
                        List<string> items = new List<string>();
                        // The number of the header just read is kept so the loop continues only
                        // while the next header carries the same field.
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        // Only this consecutive run ends up in the array. If field 5 appears again
                        // after another field, a new list is built and this array is replaced, not
                        // extended.
                        result.targetBuildingIds = items.ToArray();
                        break;
                    }
                case 6: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.targetBuildingGroups = items.ToArray();
                        break;
                    }
                // Each cost entry is its own length-delimited message with tag (7<<3)|2 = 58, or
                // 0x3A, so every iteration opens and closes a sub-item around ReadProtoItemAmount.
                case 7: {
                        List<ProtoItemAmount> items = new List<ProtoItemAmount>();
                        int expectedField = reader.FieldNumber;
                        do {
                            // The sub-item token is scoped to one entry. EndSubItem runs before
                            // TryReadFieldHeader, so the next header is read at the outer
                            // message's level.
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoItemAmount(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.projectDefiniteCosts = items.ToArray();
                        break;
                    }
                // Variable costs use the same item-amount layout as definite costs in field 7, but
                // they are kept in a separate array.
                case 8: {
                        List<ProtoItemAmount> items = new List<ProtoItemAmount>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoItemAmount(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.projectVariableCosts = items.ToArray();
                        break;
                    }
                case 9: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.rewardItems = items.ToArray();
                        break;
                    }
                // timeInSeconds, numberOfStreetTilesNeeded and cooldownTimeSeconds are read as
                // 32-bit integers.
                case 10:
                    result.timeInSeconds = reader.ReadInt32();
                    break;
                case 11:
                    result.numberOfStreetTilesNeeded = reader.ReadInt32();
                    break;
                // unlockPreReqs is a single nested message rather than a repeated one, so one
                // sub-item is opened, and a later field 12 would replace the earlier expression.
                case 12: {
                        SubItemToken subToken = ProtoReader.StartSubItem(reader);
                        result.unlockPreReqs = ReadProtoExpression(reader);
                        ProtoReader.EndSubItem(subToken, reader);
                        break;
                    }
                case 13: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.exclusiveTags = items.ToArray();
                        break;
                    }
                case 14: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.cooldownTags = items.ToArray();
                        break;
                    }
                // The cooldown duration is a plain int, separate from the cooldownTags list read
                // under field 14.
                case 15:
                    result.cooldownTimeSeconds = reader.ReadInt32();
                    break;
                case 16:
                    result.pickStyle = reader.ReadString();
                    break;
                case 17: {
                        List<ProtoSetpieceAnimation> items = new List<ProtoSetpieceAnimation>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoSetpieceAnimation(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.setpieceAnimations = items.ToArray();
                        break;
                    }
                case 18: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.targetBuildingTags = items.ToArray();
                        break;
                    }
                // category is decoded by ReadCityProjectCategory directly from this field's value,
                // without opening a sub-item.
                case 19:
                    result.category = ReadCityProjectCategory(reader);
                    break;
            }
        }
        // If a subtype or nested field was present, result refers to the object read from it, with
        // any later shared fields applied on top.
        return result;
    }
    /// <summary>
    /// Reads an item generator: the produced item's name, how many are produced per cycle, and the
    /// interval between cycles. Field 169 replaces the whole object with a nested copy read by this
    /// same method.
    /// </summary>
    private static ProtoItemGenerator ReadProtoItemGenerator(ProtoReader reader) {
        ProtoItemGenerator result = new ProtoItemGenerator();
        int fieldNumber;
        // A generator with no fields ends the loop at once and returns the freshly constructed
        // instance unchanged.
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                // The nested generator replaces result, so any of fields 1 to 3 read before it are
                // lost.
                case 169: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoItemGenerator(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.generatedItem = reader.ReadString();
                    break;
                case 2:
                    result.amountPerGeneration = reader.ReadInt32();
                    break;
                // The interval uses ReadInt64, unlike the 32-bit amount, so intervals beyond the
                // int range are read intact.
                case 3:
                    result.secondsBetweenGeneration = reader.ReadInt64();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads a base inventory or, through field 171, a capped one. Field 1 (initialValues) is the
    /// only member this method sets itself.
    /// </summary>
    private static ProtoItemInventory ReadProtoItemInventory(ProtoReader reader) {
        ProtoItemInventory result = new ProtoItemInventory();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                // Field 1 is handled inside default rather than as its own case. Every other
                // unmatched number falls to SkipField, so the effect is the same as a separate
                // case 1.
                default:
                    if (fieldNumber != 1) {
                        reader.SkipField();
                        break;
                    } else {
                        List<ProtoItemAmount> items = new List<ProtoItemAmount>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoItemAmount(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.initialValues = items.ToArray();
                        break;
                    }
                // Field 170 nests another plain inventory, read by this same method, and it
                // replaces result.
                case 170: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoItemInventory(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                // Field 171 hands off to ReadProtoCappedItemInventory, and result holds whatever
                // that reader returns. This lets the method return the capped object through its
                // ProtoItemInventory return type.
                case 171: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoCappedItemInventory(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
            }
        }
        return result;
    }
    /// <summary>
    /// Reads a capped inventory: the shared initialValues (field 1) plus per-item caps, an initial
    /// total cap and a maximum total cap (fields 11 to 13).
    /// </summary>
    private static ProtoCappedItemInventory ReadProtoCappedItemInventory(ProtoReader reader) {
        ProtoCappedItemInventory result = new ProtoCappedItemInventory();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                // Numbers other than 11, 12 and 13 fall into a second switch that handles 1 and
                // 171 and skips the rest. Field 170 is not listed there, so a plain-inventory
                // message nested here is skipped rather than read.
                default:
                    switch (fieldNumber) {
                        default:
                            reader.SkipField();
                            break;
                        // A nested capped inventory, read by this same method, replaces result, so
                        // any caps or values read before it are discarded.
                        case 171: {
                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                result = ReadProtoCappedItemInventory(reader);
                                ProtoReader.EndSubItem(token, reader);
                                break;
                            }
                        case 1: {
                                List<ProtoItemAmount> items = new List<ProtoItemAmount>();
                                int expectedField = reader.FieldNumber;
                                do {
                                    SubItemToken subToken = ProtoReader.StartSubItem(reader);
                                    items.Add(ReadProtoItemAmount(reader));
                                    ProtoReader.EndSubItem(subToken, reader);
                                } while (reader.TryReadFieldHeader(expectedField));
                                result.initialValues = items.ToArray();
                                break;
                            }
                    }
                    break;
                // initialCaps entries are item-amount messages gathered from consecutive field-11
                // entries, the same way initialValues is built from field 1.
                case 11: {
                        List<ProtoItemAmount> items = new List<ProtoItemAmount>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoItemAmount(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.initialCaps = items.ToArray();
                        break;
                    }
                // initialTotalCap and maxTotalCap are stored exactly as read, and this reader
                // makes no comparison between them.
                case 12:
                    result.initialTotalCap = reader.ReadInt32();
                    break;
                case 13:
                    result.maxTotalCap = reader.ReadInt32();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads one upgrade level for a named inventory: its size increase, level number, the id of
    /// the next level and a nested investment message. Field 172 swaps in a nested copy.
    /// </summary>
    private static ProtoInventoryUpgrade ReadProtoInventoryUpgrade(ProtoReader reader) {
        ProtoInventoryUpgrade result = new ProtoInventoryUpgrade();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                // The nested upgrade, read by this same method, replaces result, including any
                // name or level read earlier.
                case 172: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoInventoryUpgrade(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.inventoryName = reader.ReadString();
                    break;
                case 2:
                    result.inventorySizeIncrease = reader.ReadInt32();
                    break;
                case 3:
                    result.level = reader.ReadInt32();
                    break;
                // nextLevelId links levels by string id rather than by nesting, so this reader
                // handles exactly one level per message.
                case 4:
                    result.nextLevelId = reader.ReadString();
                    break;
                // investmentData is a single nested message read between its own token pair, and a
                // later field 5 would replace it.
                case 5: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result.investmentData = ReadProtoInvestment(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
            }
        }
        return result;
    }
    /// <summary>
    /// Reads an attraction building. Fields 1 to 23 use the same numbers and members as
    /// ReadProtoGuildBuilding, while fields 31 to 39 are read only here. Field 173 replaces result
    /// with a nested attraction.
    /// </summary>
    private static ProtoAttraction ReadProtoAttraction(ProtoReader reader) {
        ProtoAttraction result = new ProtoAttraction();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                // Replacement happens before shared fields are applied only if field 173 comes
                // first in the data, because everything set earlier on the old instance is lost.
                case 173: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoAttraction(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.prefab = reader.ReadString();
                    break;
                // Investment data is one nested message, read under its own sub-item token, which
                // is separate from the outer replacement token used for field 173.
                case 2: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result.investmentData = ReadProtoInvestment(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 6:
                    result.marketCategoryId = reader.ReadString();
                    break;
                case 7:
                    result.marketPriority = reader.ReadInt32();
                    break;
                // capPreReqs entries are nested messages, so each repeat opens a sub-item for
                // ReadProtoPlusCapPreReq and closes it before checking for the next field-8
                // header.
                case 8: {
                        List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoPlusCapPreReq(reader));
                            ProtoReader.EndSubItem(subToken, reader);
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
                // The y offset goes through the ReadFloat helper rather than a ProtoReader method,
                // as does every float member in this class.
                case 12:
                    result.marketBuildingIconYOffset = ReadFloat(reader);
                    break;
                case 13:
                    result.cardDetailsIcon = reader.ReadString();
                    break;
                case 14: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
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
                    result.level = reader.ReadInt32();
                    break;
                case 22:
                    result.nextLevelId = reader.ReadString();
                    break;
                case 23:
                    result.upgradeSound = reader.ReadString();
                    break;
                case 31:
                    result.uiOpenSound = reader.ReadString();
                    break;
                case 33: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.productionOrderOptionIds = items.ToArray();
                        break;
                    }
                case 34: {
                        List<ProtoItemAmount> items = new List<ProtoItemAmount>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoItemAmount(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.grantedResources = items.ToArray();
                        break;
                    }
                // grantedResourcesMax is gathered separately from grantedResources in field 34,
                // and nothing here pairs the two arrays or compares their lengths.
                case 35: {
                        List<ProtoItemAmount> items = new List<ProtoItemAmount>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoItemAmount(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.grantedResourcesMax = items.ToArray();
                        break;
                    }
                case 36:
                    result.AdditionalSlots = reader.ReadInt32();
                    break;
                // InitialSlots is a repeated int read one entry per header. Because the do loop
                // runs only after a field-37 header has been seen, the array is never set to empty
                // here; if the field is absent, the member keeps its default.
                case 37: {
                        List<int> items = new List<int>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadInt32());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.InitialSlots = items.ToArray();
                        break;
                    }
                case 38:
                    result.protoMasteryTableID = reader.ReadString();
                    break;
                // setPieceAnimation is one nested animation, unlike the repeated
                // setpieceAnimations of a city project, so a second field 39 overwrites the first.
                case 39: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result.setPieceAnimation = ReadProtoSetpieceAnimation(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
            }
        }
        return result;
    }
    /// <summary>
    /// Reads a mastery table as an array of buckets, and field 174 replaces result with a nested
    /// table.
    /// </summary>
    private static ProtoMastery ReadProtoMastery(ProtoReader reader) {
        ProtoMastery result = new ProtoMastery();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                // A nested table replaces result, so buckets read earlier in this message are
                // discarded.
                case 174: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoMastery(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                // Buckets keep their wire order, because entries are appended as they are read and
                // then copied into the array.
                case 1: {
                        List<ProtoMasteryBucket> items = new List<ProtoMasteryBucket>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoMasteryBucket(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.buckets = items.ToArray();
                        break;
                    }
            }
        }
        return result;
    }
    /// <summary>
    /// Reads one bucket: minValue, maxValue and a string value, all stored as read, with no
    /// ordering between min and max enforced here. Field 175 swaps in a nested copy.
    /// </summary>
    private static ProtoMasteryBucket ReadProtoMasteryBucket(ProtoReader reader) {
        ProtoMasteryBucket result = new ProtoMasteryBucket();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                // The nested bucket replaces result, along with any bounds read before it.
                case 175: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoMasteryBucket(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.minValue = reader.ReadInt32();
                    break;
                case 2:
                    result.maxValue = reader.ReadInt32();
                    break;
                case 3:
                    result.stringValue = reader.ReadString();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads a guild building using the shared building fields 1 to 23 and goodsRequestLimit at
    /// field 100. Attraction-only numbers such as 31 to 39 fall to default and are skipped. Field
    /// 176 swaps in a nested copy.
    /// </summary>
    private static ProtoGuildBuilding ReadProtoGuildBuilding(ProtoReader reader) {
        ProtoGuildBuilding result = new ProtoGuildBuilding();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                case 176: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoGuildBuilding(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.prefab = reader.ReadString();
                    break;
                case 2: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result.investmentData = ReadProtoInvestment(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 6:
                    result.marketCategoryId = reader.ReadString();
                    break;
                case 7:
                    result.marketPriority = reader.ReadInt32();
                    break;
                // Cap prerequisites are read exactly as in ReadProtoAttraction, one sub-item per
                // entry.
                case 8: {
                        List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoPlusCapPreReq(reader));
                            ProtoReader.EndSubItem(subToken, reader);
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
                case 14: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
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
                    result.level = reader.ReadInt32();
                    break;
                case 22:
                    result.nextLevelId = reader.ReadString();
                    break;
                case 23:
                    result.upgradeSound = reader.ReadString();
                    break;
                // Field 100 is the only member read here outside the range shared with
                // attractions.
                case 100:
                    result.goodsRequestLimit = reader.ReadInt32();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads a setpiece animation made of nested peep, peep-sequence, prop and vehicle animations
    /// plus timing, sound and VFX settings. Field 177 replaces it with a nested copy, and field 1
    /// has no case, so it is skipped.
    /// </summary>
    private static ProtoSetpieceAnimation ReadProtoSetpieceAnimation(ProtoReader reader) {
        ProtoSetpieceAnimation result = new ProtoSetpieceAnimation();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                case 177: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoSetpieceAnimation(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                // peepAnimations (field 2) and peepSeqAnimations (field 14) are separate arrays
                // read by separate readers, so both can be present at the same time.
                case 2: {
                        List<ProtoSetpiecePeepAnimation> items = new List<ProtoSetpiecePeepAnimation>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoSetpiecePeepAnimation(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.peepAnimations = items.ToArray();
                        break;
                    }
                case 3: {
                        List<ProtoSetpiecePropAnimation> items = new List<ProtoSetpiecePropAnimation>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoSetpiecePropAnimation(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.propAnimations = items.ToArray();
                        break;
                    }
                // Only one vehicle animation is kept, so a repeated field 4 overwrites the earlier
                // one.
                case 4: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result.vehicleAnimation = ReadProtoSetpieceVehicleAnimation(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 5:
                    result.inProgressAnimation = reader.ReadString();
                    break;
                case 6:
                    result.idleAnimation = reader.ReadString();
                    break;
                case 7:
                    result.willTriggerSpawnAndAttractPeeps = reader.ReadBoolean();
                    break;
                case 8:
                    result.soundName = reader.ReadString();
                    break;
                case 9:
                    result.fadeInSeconds = ReadFloat(reader);
                    break;
                case 10:
                    result.fadeOutSeconds = ReadFloat(reader);
                    break;
                // endCondition is read through its helper directly from this field's value, with
                // no sub-item.
                case 11:
                    result.endCondition = ReadSetpieceAnimationEndCondition(reader);
                    break;
                case 12:
                    result.duration = ReadFloat(reader);
                    break;
                case 13:
                    result.vfxPrefabName = reader.ReadString();
                    break;
                // Each sequence entry is its own nested message, read by
                // ReadProtoSetpiecePeepSeqAnimation inside its own token pair.
                case 14: {
                        List<ProtoSetpiecePeepSeqAnimation> items = new List<ProtoSetpiecePeepSeqAnimation>();
                        int expectedField = reader.FieldNumber;
                        do {
                            SubItemToken subToken = ProtoReader.StartSubItem(reader);
                            items.Add(ReadProtoSetpiecePeepSeqAnimation(reader));
                            ProtoReader.EndSubItem(subToken, reader);
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.peepSeqAnimations = items.ToArray();
                        break;
                    }
            }
        }
        return result;
    }
    /// <summary>
    /// Reads one peep's part of a setpiece: archetype, prefab, animation mapping and duration,
    /// spawn locator, target, fade flags, VFX and attach point, street flags and a wait animation.
    /// Field 178 replaces it with a nested copy.
    /// </summary>
    private static ProtoSetpiecePeepAnimation ReadProtoSetpiecePeepAnimation(ProtoReader reader) {
        ProtoSetpiecePeepAnimation result = new ProtoSetpiecePeepAnimation();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                case 178: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoSetpiecePeepAnimation(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.peepArchetype = reader.ReadString();
                    break;
                case 2:
                    result.peepPrefabName = reader.ReadString();
                    break;
                case 3:
                    result.peepAnimationMappingName = reader.ReadString();
                    break;
                case 4:
                    result.peepAnimationDuration = ReadFloat(reader);
                    break;
                case 5:
                    result.peepSpawnLocatorName = reader.ReadString();
                    break;
                // peepTarget is read through its helper from this field's value rather than from a
                // sub-item.
                case 6:
                    result.peepTarget = ReadSetpiecePeepAnimationPeepTarget(reader);
                    break;
                case 7:
                    result.fadesIn = reader.ReadBoolean();
                    break;
                case 8:
                    result.fadesOut = reader.ReadBoolean();
                    break;
                case 9:
                    result.peepVfx = reader.ReadString();
                    break;
                case 10:
                    result.peepVfxAttachPoint = reader.ReadString();
                    break;
                case 11:
                    result.fromStreet = reader.ReadBoolean();
                    break;
                case 12:
                    result.toStreet = reader.ReadBoolean();
                    break;
                case 13:
                    result.waitAnimationName = reader.ReadString();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads a peep that plays a sequence. Fields 3, 4 and 5 are repeated where the single-peep
    /// reader has single values, field 6 has no case and is skipped, and field 13 holds a
    /// transition animation name in place of a wait animation. Field 198 replaces it with a nested
    /// copy.
    /// </summary>
    private static ProtoSetpiecePeepSeqAnimation ReadProtoSetpiecePeepSeqAnimation(ProtoReader reader) {
        ProtoSetpiecePeepSeqAnimation result = new ProtoSetpiecePeepSeqAnimation();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                // The nested sequence replaces result, so any lists already gathered in this
                // message are lost.
                case 198: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoSetpiecePeepSeqAnimation(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.peepArchetype = reader.ReadString();
                    break;
                case 2:
                    result.peepPrefabName = reader.ReadString();
                    break;
                // Mapping names are collected from consecutive field-3 entries, in wire order.
                case 3: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.peepAnimationMappingNames = items.ToArray();
                        break;
                    }
                // Durations are read entry by entry through ReadFloat into their own array, with
                // no length check against the names or locators. For example, names a and b with a
                // single duration of 1.5 give arrays of length 2 and 1.
                case 4: {
                        List<float> items = new List<float>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(ReadFloat(reader));
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.peepAnimationDurations = items.ToArray();
                        break;
                    }
                case 5: {
                        List<string> items = new List<string>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadString());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.peepSpawnLocatorNames = items.ToArray();
                        break;
                    }
                case 7:
                    result.fadesIn = reader.ReadBoolean();
                    break;
                case 8:
                    result.fadesOut = reader.ReadBoolean();
                    break;
                case 9:
                    result.peepVfx = reader.ReadString();
                    break;
                case 10:
                    result.peepVfxAttachPoint = reader.ReadString();
                    break;
                case 11:
                    result.fromStreet = reader.ReadBoolean();
                    break;
                case 12:
                    result.toStreet = reader.ReadBoolean();
                    break;
                case 13:
                    result.peepTransitionAnimation = reader.ReadString();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads one prop's part of a setpiece as five strings: prefab, animation, spawn locator, VFX
    /// and VFX attach point. Field 179 swaps in a nested copy.
    /// </summary>
    private static ProtoSetpiecePropAnimation ReadProtoSetpiecePropAnimation(ProtoReader reader) {
        ProtoSetpiecePropAnimation result = new ProtoSetpiecePropAnimation();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                case 179: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoSetpiecePropAnimation(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.propPrefabName = reader.ReadString();
                    break;
                case 2:
                    result.propAnimationName = reader.ReadString();
                    break;
                case 3:
                    result.propSpawnLocatorName = reader.ReadString();
                    break;
                case 4:
                    result.propVfx = reader.ReadString();
                    break;
                case 5:
                    result.propVfxAttachPoint = reader.ReadString();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads the vehicle part of a setpiece: the vehicle id, its idle duration as a float and a
    /// destination name. Field 180 swaps in a nested copy.
    /// </summary>
    private static ProtoSetpieceVehicleAnimation ReadProtoSetpieceVehicleAnimation(ProtoReader reader) {
        ProtoSetpieceVehicleAnimation result = new ProtoSetpieceVehicleAnimation();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                case 180: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoSetpieceVehicleAnimation(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                case 1:
                    result.vehicleId = reader.ReadString();
                    break;
                case 2:
                    result.vehicleIdleDuration = ReadFloat(reader);
                    break;
                case 3:
                    result.vehicleDestinationName = reader.ReadString();
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Reads level cutoffs (field 1, ints) and values (field 2, floats) as two independent arrays.
    /// The reader pairs nothing and checks no lengths, so any link between cutoffs[i] and values[i]
    /// comes from the data alone. Field 181 replaces result with a nested mapping.
    /// </summary>
    private static ProtoLevelToValueMapping ReadProtoLevelToValueMapping(ProtoReader reader) {
        ProtoLevelToValueMapping result = new ProtoLevelToValueMapping();
        int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default:
                    reader.SkipField();
                    break;
                case 181: {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        result = ReadProtoLevelToValueMapping(reader);
                        ProtoReader.EndSubItem(token, reader);
                        break;
                    }
                // Cutoffs are appended in wire order and are not sorted, so the array order is
                // exactly the order in which they were written.
                case 1: {
                        List<int> items = new List<int>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(reader.ReadInt32());
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.levelCutoffs = items.ToArray();
                        break;
                    }
                // For entries 1, 5 and 10 followed by 0.5, 1.0 and 2.0, the result is levelCutoffs
                // {1, 5, 10} and values {0.5, 1, 2}, each built by its own do loop.
                case 2: {
                        List<float> items = new List<float>();
                        int expectedField = reader.FieldNumber;
                        do {
                            items.Add(ReadFloat(reader));
                        } while (reader.TryReadFieldHeader(expectedField));
                        result.values = items.ToArray();
                        break;
                    }
            }
        }
        return result;
    }
}
