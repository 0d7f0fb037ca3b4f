/*
 * Callback receiving an item id together with a finishCurrency string.
 */
using UnityEngine;

public delegate void ItemIdHandlerWithCurrency(string itemId, string finishCurrency);
