/*
 * Writes UVAnimationRate into the second UV channel of every vertex of the shared mesh once, at
 * Awake.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class WaterAnimation : MonoBehaviour
{
	MeshFilter _meshFilter;

	public Vector2 UVAnimationRate = new Vector2(1.0f, 0.0f);

	void Awake()
	{
		if (this.enabled)
		{
			if (_meshFilter == null)
				_meshFilter = GetComponent<MeshFilter>();

			var sharedMesh = _meshFilter.sharedMesh;

			// The name suffix marks a mesh already written, so objects sharing one mesh keep the
			// first object's rate.
			if (!sharedMesh.name.EndsWith("_animated"))
			{
				Vector2[] vectorArray = new Vector2[sharedMesh.vertexCount];
				for (int i = 0; i < sharedMesh.vertexCount; i++)
				{
					vectorArray[i] = UVAnimationRate;
				}
				sharedMesh.uv2 = vectorArray;

				sharedMesh.name += "_animated";
			}

			_meshFilter.sharedMesh = sharedMesh;
		}
	}
}
