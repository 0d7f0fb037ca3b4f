/*
 * Exposes a settable MeshRenderer and MeshFilter pair for any implementing object.
 */
using UnityEngine;

public interface IMeshReference {
	MeshRenderer Renderer { get; set; }
	MeshFilter Filter { get; set; }
}
