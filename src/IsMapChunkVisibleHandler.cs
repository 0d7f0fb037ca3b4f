/*
 * Answers a chunk's visibility through the ref bool, so handlers overwrite the caller's value.
 */
using UnityEngine;

public delegate void IsMapChunkVisibleHandler(string chunkId, ref bool isVisible);
