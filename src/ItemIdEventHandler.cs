/*
 * Callback receiving an item id and the id of the related event.
 */
using UnityEngine;

public delegate void ItemIdEventHandler(string id, string eventId);
