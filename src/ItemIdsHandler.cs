/*
 * Callback receiving a set of item ids, so each id appears once.
 */
using System.Collections.Generic;

public delegate void ItemIdsHandler(HashSet<string> itemIds);
