/*
 * Callback carrying an id, an event id and string-keyed integer rewards.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void IdEventRewardsHandler(string id, string eventId, Dictionary<string, int> rewards);
