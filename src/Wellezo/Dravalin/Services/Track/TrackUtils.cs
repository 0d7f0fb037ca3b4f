/*
 * Turns the arguments for one kind of tracking event into a new Dictionary<string, object>
 * payload, with one public static builder per event kind. Required arguments are written as given,
 * and most optional ones are written only when non-null (strings only when non-empty). Where a
 * method takes logMulti, setting it adds a "ztrackEvent" key holding that builder's fixed event
 * name. Values such as Channel, Gender, Provider, PerfMetric and NumFriendsMetric are turned into
 * strings through TrackServiceConstants.StringValue, and a Taxonomy is merged in through
 * Taxonomy.SetTaxonomy. GoodsPurchaseToDictionary and GoodsUseToDictionary both start from the
 * private GoodsToDictionary and then add their own keys. Every key goes in through Dictionary.Add,
 * so no two steps of one builder may write the same key.
 */
using System;
using System.Collections.Generic;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Holds no state: every builder returns a fresh dictionary that belongs to the caller, who may
    /// add more keys to it, as the Goods wrappers do with the private helper's result.
    /// </summary>
    public class TrackUtils
    {
        /// <summary>
        /// counter is always written, even when null, because only the optional arguments are
        /// checked. Example: CountToDictionary("clicks", value: 3, logMulti: true) writes
        /// counter=clicks, ztrackEvent=count and value=3, then whatever SetTaxonomy adds.
        /// </summary>
        public static Dictionary<string, object> CountToDictionary(string counter, int? value = null, Taxonomy taxonomy = null, string attribute = null, bool? sampleByUser = null, double? sampleRate = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"counter", counter}
            };
            // The event name written under ztrackEvent is fixed per builder; here it is "count".
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "count");
            }
            // Only null is skipped, so a value of 0 is still written, and .Value stores a plain
            // int.
            if (value != null)
            {
                dictionary.Add("value", value.Value);
            }
            // An empty attribute string counts as absent and leaves the key out, the same as null.
            if (!string.IsNullOrEmpty(attribute))
            {
                dictionary.Add("attribute", attribute);
            }
            // sampleByUser false is still written; only null leaves the key out.
            if (sampleByUser != null)
            {
                dictionary.Add("sampleByUser", sampleByUser.Value);
            }
            // sampleRate is written as given, with no range check, so a value outside 0..1 passes
            // through unchanged.
            if (sampleRate != null)
            {
                dictionary.Add("sampleRate", sampleRate.Value);
            }
            // The taxonomy goes in last and is given the dictionary itself to add to. Because
            // Dictionary.Add throws on a repeated key, no key SetTaxonomy writes may match one
            // added above.
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// Has no required key, so with every argument left at its default the result is an empty
        /// dictionary. Array elements are stored under positional names, so the i-th string goes
        /// under TrackServiceConstants.StringNames[i] and the j-th number under NumberNames[j].
        /// </summary>
        public static Dictionary<string, object> CountDetailToDictionary(string[] stringValues = null, int[] numberValues = null, bool? sampleByUser = null, double? sampleRate = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "countDetail");
            }
            if (sampleByUser != null)
            {
                dictionary.Add("sampleByUser", sampleByUser.Value);
            }
            if (sampleRate != null)
            {
                dictionary.Add("sampleRate", sampleRate.Value);
            }
            if (stringValues != null)
            {
                // stringValues may be no longer than StringNames, or indexing it throws
                // IndexOutOfRangeException after the earlier keys have already been added. Null
                // elements are still written, since only the array itself is checked. Example:
                // {"a","b"} writes StringNames[0]=a and StringNames[1]=b.
                for (int i = 0; i < stringValues.Length; i++)
                {
                    dictionary.Add(TrackServiceConstants.StringNames[i], stringValues[i]);
                }
            }
            if (numberValues != null)
            {
                // Numbers follow the same positional rule against NumberNames. A name that matches
                // one from StringNames or an earlier key makes Add throw ArgumentException.
                for (int j = 0; j < numberValues.Length; j++)
                {
                    dictionary.Add(TrackServiceConstants.NumberNames[j], numberValues[j]);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// metric is turned into its string through TrackServiceConstants.StringValue, so the
        /// dictionary holds that string and not the PerfMetric itself.
        /// </summary>
        public static Dictionary<string, object> PerfToDictionary(PerfMetric metric, int? value = null, Taxonomy taxonomy = null, bool? sampleByUser = null, double? sampleRate = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {
                    "metric",
                    TrackServiceConstants.StringValue(metric)
                }
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "perf");
            }
            // A 0 value is written; only a missing value is left out.
            if (value != null)
            {
                dictionary.Add("value", value.Value);
            }
            if (sampleByUser != null)
            {
                dictionary.Add("sampleByUser", sampleByUser.Value);
            }
            if (sampleRate != null)
            {
                dictionary.Add("sampleRate", sampleRate.Value);
            }
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// language is always written, even when null. value1 and value2 are checked separately, so
        /// either may appear without the other.
        /// </summary>
        public static Dictionary<string, object> LanguageToDictionary(string language, int? value1 = null, int? value2 = null, Taxonomy taxonomy = null, bool? isChanged = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"language", language}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "language");
            }
            if (value1 != null)
            {
                dictionary.Add("value1", value1.Value);
            }
            if (value2 != null)
            {
                dictionary.Add("value2", value2.Value);
            }
            // isChanged false is written; only null leaves the key out.
            if (isChanged != null)
            {
                dictionary.Add("isChanged", isChanged.Value);
            }
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// numFriends is a plain int and is always written, 0 included. Only experimentName is
        /// optional, and an empty name is dropped. No taxonomy is merged for this event.
        /// </summary>
        public static Dictionary<string, object> NumFriendsToDictionary(NumFriendsMetric metric, int numFriends, string experimentName = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {
                    "metric",
                    TrackServiceConstants.StringValue(metric)
                },
                {"numFriends", numFriends}
            };
            // The event name here is "numFriends", which is the same text as the data key written
            // above; the two keys differ, so they don't collide.
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "numFriends");
            }
            if (!string.IsNullOrEmpty(experimentName))
            {
                dictionary.Add("experimentName", experimentName);
            }
            return dictionary;
        }

        /// <summary>
        /// The eight leading arguments are always written, even when one of those strings is null
        /// or empty. The later optional strings are written only when non-empty. gender is stored
        /// as its StringValue string, not as the Gender value.
        /// </summary>
        public static Dictionary<string, object> DemographicToDictionary(int age, string firstName, string lastName, string userName, Gender gender, string email, string locale, string timezone, int? ageMax = null, int? ageMin = null, DateTime? birthdate = null, string city = null, string state = null, string country = null, string zip = null, string ip = null, string ipCountry = null, string phone = null, string pictureUrl = null, bool? emailStatus = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"age", age},
                {"firstName", firstName},
                {"lastName", lastName},
                {"userName", userName},
                {
                    "gender",
                    TrackServiceConstants.StringValue(gender)
                },
                {"email", email},
                {"locale", locale},
                {"timezone", timezone}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "demographic");
            }
            // ageMax is added as the int? itself rather than .Value. Boxing a nullable that has a
            // value yields a boxed int, so the stored object matches what .Value would give.
            if (ageMax != null)
            {
                dictionary.Add("ageMax", ageMax);
            }
            if (ageMin != null)
            {
                dictionary.Add("ageMin", ageMin);
            }
            // birthdate is stored as a DateTime object. It is not turned into a timestamp the way
            // VisitToDictionary turns fromTs.
            if (birthdate != null)
            {
                dictionary.Add("birthdate", birthdate);
            }
            if (!string.IsNullOrEmpty(city))
            {
                dictionary.Add("city", city);
            }
            if (!string.IsNullOrEmpty(state))
            {
                dictionary.Add("state", state);
            }
            if (!string.IsNullOrEmpty(country))
            {
                dictionary.Add("country", country);
            }
            if (!string.IsNullOrEmpty(zip))
            {
                dictionary.Add("zip", zip);
            }
            if (!string.IsNullOrEmpty(ip))
            {
                dictionary.Add("ip", ip);
            }
            if (!string.IsNullOrEmpty(ipCountry))
            {
                dictionary.Add("ipCountry", ipCountry);
            }
            if (!string.IsNullOrEmpty(phone))
            {
                dictionary.Add("phone", phone);
            }
            if (!string.IsNullOrEmpty(pictureUrl))
            {
                dictionary.Add("pictureUrl", pictureUrl);
            }
            // emailStatus false is still written; only null leaves the key out.
            if (emailStatus != null)
            {
                dictionary.Add("emailStatus", emailStatus.Value);
            }
            return dictionary;
        }

        /// <summary>
        /// Every argument is optional, so with the defaults the result is empty. authTime stays a
        /// DateTime, and ssoStatus false is still written.
        /// </summary>
        public static Dictionary<string, object> AuthToDictionary(string authFlow = null, DateTime? authTime = null, string ip = null, bool? ssoStatus = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "auth");
            }
            if (!string.IsNullOrEmpty(authFlow))
            {
                dictionary.Add("authFlow", authFlow);
            }
            if (authTime != null)
            {
                dictionary.Add("authTime", authTime.Value);
            }
            if (ssoStatus != null)
            {
                dictionary.Add("ssoStatus", ssoStatus.Value);
            }
            if (!string.IsNullOrEmpty(ip))
            {
                dictionary.Add("ip", ip);
            }
            return dictionary;
        }

        /// <summary>
        /// attribute and value1 are always written. value2 to value4 are each checked on their own,
        /// so value3 can appear without value2.
        /// </summary>
        public static Dictionary<string, object> AssociateToDictionary(string attribute, string value1, Taxonomy taxonomy = null, string value2 = null, string value3 = null, string value4 = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"attribute", attribute},
                {"value1", value1}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "associate");
            }
            // Here the taxonomy is merged before value2 to value4, not last. Those later Adds
            // would throw if SetTaxonomy had already written any of the same keys.
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            if (!string.IsNullOrEmpty(value2))
            {
                dictionary.Add("value2", value2);
            }
            if (!string.IsNullOrEmpty(value3))
            {
                dictionary.Add("value3", value3);
            }
            if (!string.IsNullOrEmpty(value4))
            {
                dictionary.Add("value4", value4);
            }
            return dictionary;
        }

        /// <summary>
        /// Both arguments are required. The earlier Snid and Zid are written as strings under
        /// value2 and value3 through each type's ToString, and no value1 key is written.
        /// </summary>
        public static Dictionary<string, object> SocialNetworkTransitionToDictionary(Snid priorSnid, Zid priorZid, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {
                    "value2",
                    priorSnid.ToString()
                },
                {
                    "value3",
                    priorZid.ToString()
                }
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "socialNetworkTransition");
            }
            return dictionary;
        }

        /// <summary>
        /// Every argument is optional. channel goes through StringValue, fromZid and fromSnid
        /// through ToString, and fromTs through TimeUtil.DateTimeToTimestamp, so no raw Channel,
        /// Zid, Snid or DateTime ends up in the result.
        /// </summary>
        public static Dictionary<string, object> VisitToDictionary(bool? isActive = null, Taxonomy taxonomy = null, Channel? channel = null, Zid? fromZid = null, Snid? fromSnid = null, DateTime? fromTs = null, int? externalSendId = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "visit");
            }
            if (channel != null)
            {
                dictionary.Add("channel", TrackServiceConstants.StringValue(channel.Value));
            }
            if (isActive != null)
            {
                dictionary.Add("isActive", isActive.Value);
            }
            // Zid? with .Value means Zid is a value type. It is turned into a string here so the
            // payload holds text.
            if (fromZid != null)
            {
                dictionary.Add("fromZid", fromZid.Value.ToString());
            }
            if (fromSnid != null)
            {
                dictionary.Add("fromSnid", fromSnid.Value.ToString());
            }
            if (fromTs != null)
            {
                dictionary.Add("fromTs", TimeUtil.DateTimeToTimestamp(fromTs.Value));
            }
            if (externalSendId != null)
            {
                // externalSendId is added as the int? itself. As with ageMax, the stored object is
                // a boxed int.
                dictionary.Add("externalSendId", externalSendId);
            }
            // The taxonomy goes in after every visit key, so SetTaxonomy must not write channel,
            // isActive or any of the from* keys.
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// startTs and endTs are required and stored as DateTime objects. Nothing relates them, so
        /// an endTs before startTs is written as given. activeTime is a DateTime? and is also
        /// stored without conversion.
        /// </summary>
        public static Dictionary<string, object> SessionToDictionary(DateTime startTs, DateTime endTs, DateTime? activeTime = null, Taxonomy taxonomy = null, string attribute1 = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"startTs", startTs},
                {"endTs", endTs}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "session");
            }
            if (!string.IsNullOrEmpty(attribute1))
            {
                dictionary.Add("attribute1", attribute1);
            }
            if (activeTime != null)
            {
                dictionary.Add("activeTime", activeTime.Value);
            }
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// channel is required and stored as its StringValue. The taxonomy is merged before
        /// externalSendId and sendKey, so those two keys must not be among what SetTaxonomy writes.
        /// </summary>
        public static Dictionary<string, object> InstallToDictionary(Channel channel, string sendKey = null, Taxonomy taxonomy = null, int? externalSendId = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {
                    "channel",
                    TrackServiceConstants.StringValue(channel)
                }
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "install");
            }
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            if (externalSendId != null)
            {
                dictionary.Add("externalSendId", externalSendId);
            }
            if (!string.IsNullOrEmpty(sendKey))
            {
                dictionary.Add("sendKey", sendKey);
            }
            return dictionary;
        }

        /// <summary>
        /// The taxonomy is merged first, before ztrackEvent. With logMulti false the result holds
        /// only what SetTaxonomy writes.
        /// </summary>
        public static Dictionary<string, object> PreInstallToDictionary(Taxonomy taxonomy = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "preInstall");
            }
            return dictionary;
        }

        /// <summary>
        /// sendKey is written even when null or empty, and externalSendId is added only when
        /// present. The ztrackEvent value here is "preinstallSendkey" with a lowercase k, which
        /// differs in case from "installSendKey" in InstallSendKeyToDictionary.
        /// </summary>
        public static Dictionary<string, object> PreinstallSendKeyToDictionary(string sendKey, int? externalSendId, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"sendKey", sendKey}
            };
            if (externalSendId != null)
            {
                dictionary.Add("externalSendId", externalSendId.Value);
            }
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "preinstallSendkey");
            }
            return dictionary;
        }

        /// <summary>
        /// Builds the same payload as PreinstallSendKeyToDictionary and differs only in the
        /// ztrackEvent value. A layout change made to one of the two does not carry over to the
        /// other.
        /// </summary>
        public static Dictionary<string, object> InstallSendKeyToDictionary(string sendKey, int? externalSendId, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"sendKey", sendKey}
            };
            if (externalSendId != null)
            {
                dictionary.Add("externalSendId", externalSendId.Value);
            }
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "installSendKey");
            }
            return dictionary;
        }

        /// <summary>
        /// Carries no data, so the result is empty unless logMulti adds the ztrackEvent tag.
        /// </summary>
        public static Dictionary<string, object> UninstallToDictionary(bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "uninstall");
            }
            return dictionary;
        }

        /// <summary>
        /// milestone and value are both strings written without any check, so null or empty values
        /// are kept.
        /// </summary>
        public static Dictionary<string, object> MilestoneToDictionary(string milestone, string value, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"milestone", milestone},
                {"value", value}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "milestone");
            }
            return dictionary;
        }

        /// <summary>
        /// level is written as given, with no range check, so 0 or negative levels pass through.
        /// </summary>
        public static Dictionary<string, object> LevelToDictionary(int level, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"level", level}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "level");
            }
            return dictionary;
        }

        /// <summary>
        /// Takes no logMulti, so its result never carries ztrackEvent. channel is turned into a
        /// string by StringValue. externalSendId is added after the taxonomy as the int? itself, so
        /// it is stored as a boxed int.
        /// </summary>
        public static Dictionary<string, object> BuildSendKeyToDictionary(Channel channel, Taxonomy taxonomy = null, int? externalSendId = null)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {
                    "channel",
                    TrackServiceConstants.StringValue(channel)
                }
            };
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            if (externalSendId != null)
            {
                dictionary.Add("externalSendId", externalSendId);
            }
            return dictionary;
        }

        /// <summary>
        /// sendKeyOld is always written, and every other argument is an optional override stored
        /// under a key named override-something. There is no logMulti parameter, so ztrackEvent is
        /// never written.
        /// </summary>
        public static Dictionary<string, object> RebuildSendKeyToDictionary(string sendKeyOld, Channel? overrideChannel = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, bool? setNewSendTime = null)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"sendKeyOld", sendKeyOld}
            };
            // The override taxonomy does not go through SetTaxonomy. Its five properties are
            // copied into overrideKingdom through overrideGenus with none of the emptiness checks
            // the other overrides get, so each key is written with whatever that property holds.
            if (overrideTaxonomy != null)
            {
                dictionary.Add("overrideKingdom", overrideTaxonomy.Kingdom);
                dictionary.Add("overridePhylum", overrideTaxonomy.Phylum);
                dictionary.Add("overrideClass", overrideTaxonomy.Class);
                dictionary.Add("overrideFamily", overrideTaxonomy.Family);
                dictionary.Add("overrideGenus", overrideTaxonomy.Genus);
            }
            // overrideChannel is turned into a string by StringValue, the same way a required
            // channel is elsewhere.
            if (overrideChannel != null)
            {
                dictionary.Add("overrideChannel", TrackServiceConstants.StringValue(overrideChannel.Value));
            }
            if (overrideExternalSendId != null)
            {
                dictionary.Add("overrideExternalSendId", overrideExternalSendId.Value);
            }
            // overrideKey1 to overrideKey5 are checked separately, so any subset can appear.
            // Example: only overrideKey2 set writes sendKeyOld and overrideKey2 alone.
            if (!string.IsNullOrEmpty(overrideKey1))
            {
                dictionary.Add("overrideKey1", overrideKey1);
            }
            if (!string.IsNullOrEmpty(overrideKey2))
            {
                dictionary.Add("overrideKey2", overrideKey2);
            }
            if (!string.IsNullOrEmpty(overrideKey3))
            {
                dictionary.Add("overrideKey3", overrideKey3);
            }
            if (!string.IsNullOrEmpty(overrideKey4))
            {
                dictionary.Add("overrideKey4", overrideKey4);
            }
            if (!string.IsNullOrEmpty(overrideKey5))
            {
                dictionary.Add("overrideKey5", overrideKey5);
            }
            // setNewSendTime false is still written; only null leaves it out.
            if (setNewSendTime != null)
            {
                dictionary.Add("setNewSendTime", setNewSendTime.Value);
            }
            return dictionary;
        }

        /// <summary>
        /// sendKey and status are both required strings written without any check. status is stored
        /// as free text, not a converted value.
        /// </summary>
        public static Dictionary<string, object> MessageSendKeyToDictionary(string sendKey, string status, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"sendKey", sendKey},
                {"status", status}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "messageSendKey");
            }
            return dictionary;
        }

        /// <summary>
        /// targetZidList is stored as the array reference itself, so later changes the caller makes
        /// to that array show through the dictionary, and a null array is written as null.
        /// </summary>
        public static Dictionary<string, object> SocialToDictionary(string action, Zid[] targetZidList, Taxonomy taxonomy = null, string actionObject = null, int? amount = null, string attribute1 = null, bool? sampleByUser = null, double? sampleRate = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"action", action},
                {"targetZidList", targetZidList}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "social");
            }
            // A 0 amount is written; only a missing amount is left out.
            if (amount != null)
            {
                dictionary.Add("amount", amount.Value);
            }
            if (!string.IsNullOrEmpty(actionObject))
            {
                dictionary.Add("actionObject", actionObject);
            }
            if (!string.IsNullOrEmpty(attribute1))
            {
                dictionary.Add("attribute1", attribute1);
            }
            if (sampleByUser != null)
            {
                dictionary.Add("sampleByUser", sampleByUser.Value);
            }
            if (sampleRate != null)
            {
                dictionary.Add("sampleRate", sampleRate.Value);
            }
            // The taxonomy goes in last, after the sampling keys, so those keys must not be among
            // what SetTaxonomy writes.
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// Shared core for GoodsPurchaseToDictionary and GoodsUseToDictionary. It writes the three
        /// required goods keys and every shared optional field, and it adds no ztrackEvent, leaving
        /// that to the callers. goodsType and goodsSubtype are stored as passed rather than through
        /// StringValue, and the second one is keyed goodsSubType.
        /// </summary>
        private static Dictionary<string, object> GoodsToDictionary(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, bool? sampleByUser = null, double? sampleRate = null)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"goodsName", goodsName},
                {"goodsType", goodsType},
                {"goodsSubType", goodsSubtype}
            };
            // Each numeric field is written whenever it is non-null, so zero amounts and balances
            // still appear and stay distinct from missing ones.
            if (amount1 != null)
            {
                dictionary.Add("amount1", amount1.Value);
            }
            if (totalAmount != null)
            {
                dictionary.Add("totalAmount", totalAmount.Value);
            }
            // currency1 to currency4 and currencyFlow are checked separately, so a currency can
            // appear without a matching amount.
            if (!string.IsNullOrEmpty(currency1))
            {
                dictionary.Add("currency1", currency1);
            }
            if (!string.IsNullOrEmpty(currency2))
            {
                dictionary.Add("currency2", currency2);
            }
            if (!string.IsNullOrEmpty(currency3))
            {
                dictionary.Add("currency3", currency3);
            }
            if (!string.IsNullOrEmpty(currency4))
            {
                dictionary.Add("currency4", currency4);
            }
            if (!string.IsNullOrEmpty(currencyFlow))
            {
                dictionary.Add("currencyFlow", currencyFlow);
            }
            if (sampleByUser != null)
            {
                dictionary.Add("sampleByUser", sampleByUser.Value);
            }
            if (sampleRate != null)
            {
                dictionary.Add("sampleRate", sampleRate.Value);
            }
            if (value1 != null)
            {
                dictionary.Add("value1", value1.Value);
            }
            if (value2 != null)
            {
                dictionary.Add("value2", value2.Value);
            }
            if (value3 != null)
            {
                dictionary.Add("value3", value3.Value);
            }
            if (value4 != null)
            {
                dictionary.Add("value4", value4.Value);
            }
            if (paidAmount != null)
            {
                dictionary.Add("paidAmount", paidAmount.Value);
            }
            if (paidBalance != null)
            {
                dictionary.Add("paidBalance", paidBalance.Value);
            }
            if (freeAmount != null)
            {
                dictionary.Add("freeAmount", freeAmount.Value);
            }
            if (freeBalance != null)
            {
                dictionary.Add("freeBalance", freeBalance.Value);
            }
            // The taxonomy is added after every goods key. The wrappers then add their own keys to
            // the same dictionary, so those keys must not match anything SetTaxonomy wrote either.
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// Passes its first 21 arguments unchanged and in the same order to GoodsToDictionary, then
        /// adds ztrackEvent, itemCode and image_url. Example: with itemCode "sku1" and an empty
        /// imageUrl, only itemCode is added on top of the core keys.
        /// </summary>
        public static Dictionary<string, object> GoodsPurchaseToDictionary(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, bool? sampleByUser = null, double? sampleRate = null, string itemCode = null, string imageUrl = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = GoodsToDictionary(goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleByUser, sampleRate);
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "goodsPurchase");
            }
            if (!string.IsNullOrEmpty(itemCode))
            {
                dictionary.Add("itemCode", itemCode);
            }
            if (!string.IsNullOrEmpty(imageUrl))
            {
                // imageUrl is stored under image_url, with an underscore instead of the camel case
                // used elsewhere, and any reader of this key must use that exact spelling.
                dictionary.Add("image_url", imageUrl);
            }
            return dictionary;
        }

        /// <summary>
        /// Passes arguments the same way as GoodsPurchaseToDictionary. Its only extra payload key
        /// is useType, which is dropped when empty.
        /// </summary>
        public static Dictionary<string, object> GoodsUseToDictionary(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, bool? sampleByUser = null, double? sampleRate = null, string useType = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = GoodsToDictionary(goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleByUser, sampleRate);
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "goodsUse");
            }
            if (!string.IsNullOrEmpty(useType))
            {
                dictionary.Add("useType", useType);
            }
            return dictionary;
        }

        /// <summary>
        /// amount1 and currency1 are required. Amounts 2 to 4 and currencies 2 to 4 are checked
        /// separately, so amount2 can be written without currency2 and the other way round.
        /// Example: amount1 10, currency1 "coins", amount2 5 writes those three keys plus the
        /// taxonomy keys.
        /// </summary>
        public static Dictionary<string, object> EconomyToDictionary(int amount1, string currency1, Taxonomy taxonomy = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? amount2 = null, int? amount3 = null, int? amount4 = null, int? totalAmount = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"amount1", amount1},
                {"currency1", currency1}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "economy");
            }
            if (totalAmount != null)
            {
                dictionary.Add("totalAmount", totalAmount.Value);
            }
            if (!string.IsNullOrEmpty(currency2))
            {
                dictionary.Add("currency2", currency2);
            }
            if (!string.IsNullOrEmpty(currency3))
            {
                dictionary.Add("currency3", currency3);
            }
            if (!string.IsNullOrEmpty(currency4))
            {
                dictionary.Add("currency4", currency4);
            }
            if (!string.IsNullOrEmpty(currencyFlow))
            {
                dictionary.Add("currencyFlow", currencyFlow);
            }
            if (amount2 != null)
            {
                dictionary.Add("amount2", amount2.Value);
            }
            if (amount3 != null)
            {
                dictionary.Add("amount3", amount3.Value);
            }
            if (amount4 != null)
            {
                dictionary.Add("amount4", amount4.Value);
            }
            Taxonomy.SetTaxonomy(dictionary, taxonomy);
            return dictionary;
        }

        /// <summary>
        /// kingdom and phylum arrive as plain strings and are written under their own keys without
        /// going through Taxonomy.SetTaxonomy. provider is turned into a string by StringValue.
        /// </summary>
        public static Dictionary<string, object> PaymentToDictionary(int amount1, string currency1, Provider provider, string transId = null, string status = null, string kingdom = null, string phylum = null, int? amount2 = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"amount1", amount1},
                {"currency1", currency1},
                {
                    "provider",
                    TrackServiceConstants.StringValue(provider)
                }
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "payment");
            }
            if (!string.IsNullOrEmpty(transId))
            {
                dictionary.Add("transId", transId);
            }
            if (!string.IsNullOrEmpty(status))
            {
                dictionary.Add("status", status);
            }
            if (!string.IsNullOrEmpty(kingdom))
            {
                dictionary.Add("kingdom", kingdom);
            }
            if (!string.IsNullOrEmpty(phylum))
            {
                dictionary.Add("phylum", phylum);
            }
            // A 0 amount2 is written; only a missing value is left out.
            if (amount2 != null)
            {
                dictionary.Add("amount2", amount2.Value);
            }
            return dictionary;
        }

        /// <summary>
        /// userAgent is the only required field. browser, version, os and locale are each optional,
        /// and nothing here parses userAgent to fill them in.
        /// </summary>
        public static Dictionary<string, object> UserAgentToDictionary(string userAgent, string browser = null, string version = null, string os = null, string locale = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"userAgent", userAgent}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "userAgent");
            }
            if (!string.IsNullOrEmpty(browser))
            {
                dictionary.Add("browser", browser);
            }
            if (!string.IsNullOrEmpty(version))
            {
                dictionary.Add("version", version);
            }
            if (!string.IsNullOrEmpty(os))
            {
                dictionary.Add("os", os);
            }
            if (!string.IsNullOrEmpty(locale))
            {
                dictionary.Add("locale", locale);
            }
            return dictionary;
        }

        /// <summary>
        /// toZidList is stored as the array reference and channel as its StringValue. The other
        /// arguments are optional overrides written under their own names.
        /// </summary>
        public static Dictionary<string, object> MessageToDictionary(Zid[] toZidList, Channel channel, string sendKey = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, DateTime? overrideFromTime = null, int? overrideExternalSendId = null, Taxonomy overrideTaxonomy = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"toZidList", toZidList},
                {
                    "channel",
                    TrackServiceConstants.StringValue(channel)
                }
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "message");
            }
            if (!string.IsNullOrEmpty(sendKey))
            {
                dictionary.Add("sendKey", sendKey);
            }
            if (!string.IsNullOrEmpty(overrideKey1))
            {
                dictionary.Add("overrideKey1", overrideKey1);
            }
            if (!string.IsNullOrEmpty(overrideKey2))
            {
                dictionary.Add("overrideKey2", overrideKey2);
            }
            if (!string.IsNullOrEmpty(overrideKey3))
            {
                dictionary.Add("overrideKey3", overrideKey3);
            }
            if (!string.IsNullOrEmpty(overrideKey4))
            {
                dictionary.Add("overrideKey4", overrideKey4);
            }
            if (!string.IsNullOrEmpty(overrideKey5))
            {
                dictionary.Add("overrideKey5", overrideKey5);
            }
            // overrideFromTime is stored as a DateTime. It is not converted with TimeUtil the way
            // fromTs is in VisitToDictionary.
            if (overrideFromTime != null)
            {
                dictionary.Add("overrideFromTime", overrideFromTime.Value);
            }
            if (overrideExternalSendId != null)
            {
                dictionary.Add("overrideExternalSendId", overrideExternalSendId.Value);
            }
            // As in RebuildSendKeyToDictionary, the override taxonomy's five properties are copied
            // directly with no emptiness checks, and this happens last.
            if (overrideTaxonomy != null)
            {
                dictionary.Add("overrideKingdom", overrideTaxonomy.Kingdom);
                dictionary.Add("overridePhylum", overrideTaxonomy.Phylum);
                dictionary.Add("overrideClass", overrideTaxonomy.Class);
                dictionary.Add("overrideFamily", overrideTaxonomy.Family);
                dictionary.Add("overrideGenus", overrideTaxonomy.Genus);
            }
            return dictionary;
        }

        /// <summary>
        /// Only sendKey is required and it is written unchecked. The three click types are
        /// independent optional strings, so clickType3 can appear without clickType1.
        /// </summary>
        public static Dictionary<string, object> MessageClickSendKeyToDictionary(string sendKey, string clickType1 = null, string clickType2 = null, string clickType3 = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"sendKey", sendKey}
            };
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "messageClickSendKey");
            }
            if (!string.IsNullOrEmpty(clickType1))
            {
                dictionary.Add("clickType1", clickType1);
            }
            if (!string.IsNullOrEmpty(clickType2))
            {
                dictionary.Add("clickType2", clickType2);
            }
            if (!string.IsNullOrEmpty(clickType3))
            {
                dictionary.Add("clickType3", clickType3);
            }
            return dictionary;
        }

        /// <summary>
        /// Every argument is optional, so with the defaults the result is either empty or holds
        /// only ztrackEvent.
        /// </summary>
        public static Dictionary<string, object> MessageClickToDictionary(string sendKey = null, Channel? overrideChannel = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, string clickType1 = null, string clickType2 = null, string clickType3 = null, Taxonomy overrideTaxonomy = null, bool logMulti = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (logMulti)
            {
                dictionary.Add("ztrackEvent", "messageClick");
            }
            // sendKey is tested only against null, so an empty string is still written here. The
            // override keys and click types below drop empty strings.
            if (sendKey != null)
            {
                dictionary.Add("sendKey", sendKey);
            }
            if (overrideChannel != null)
            {
                dictionary.Add("overrideChannel", TrackServiceConstants.StringValue(overrideChannel.Value));
            }
            if (!string.IsNullOrEmpty(overrideKey1))
            {
                dictionary.Add("overrideKey1", overrideKey1);
            }
            if (!string.IsNullOrEmpty(overrideKey2))
            {
                dictionary.Add("overrideKey2", overrideKey2);
            }
            if (!string.IsNullOrEmpty(overrideKey3))
            {
                dictionary.Add("overrideKey3", overrideKey3);
            }
            if (!string.IsNullOrEmpty(overrideKey4))
            {
                dictionary.Add("overrideKey4", overrideKey4);
            }
            if (!string.IsNullOrEmpty(overrideKey5))
            {
                dictionary.Add("overrideKey5", overrideKey5);
            }
            if (!string.IsNullOrEmpty(clickType1))
            {
                dictionary.Add("clickType1", clickType1);
            }
            if (!string.IsNullOrEmpty(clickType2))
            {
                dictionary.Add("clickType2", clickType2);
            }
            if (!string.IsNullOrEmpty(clickType3))
            {
                dictionary.Add("clickType3", clickType3);
            }
            // The override taxonomy is expanded into five keys the same way as in
            // MessageToDictionary, with each property written as it stands.
            if (overrideTaxonomy != null)
            {
                dictionary.Add("overrideKingdom", overrideTaxonomy.Kingdom);
                dictionary.Add("overridePhylum", overrideTaxonomy.Phylum);
                dictionary.Add("overrideClass", overrideTaxonomy.Class);
                dictionary.Add("overrideFamily", overrideTaxonomy.Family);
                dictionary.Add("overrideGenus", overrideTaxonomy.Genus);
            }
            return dictionary;
        }

        /// <summary>
        /// Public parameterless constructor. Every member is static, so an instance carries no
        /// state.
        /// </summary>
        public TrackUtils()
        {
        }
    }
}
