/*
 * Callback receiving a single item id as a string.
 */
using UnityEngine;

public delegate void ItemIdHandler(string itemId);
