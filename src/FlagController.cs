using UnityEngine;

/// <summary>
/// On a building prefab: the names of the nodes a flag flies from. FlagManager puts a flag on
/// each such node of a model made from the prefab.
/// </summary>
public class FlagController : MonoBehaviour
{
	public string[] flagNodes;
}
