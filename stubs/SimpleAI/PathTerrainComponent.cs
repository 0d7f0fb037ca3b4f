// Stand-in for PathTerrainComponent (SimpleAI navigation library): a component that holds a path terrain for a
// PathManagerComponent to plan on.
using UnityEngine;
using SimpleAI.Navigation;

public abstract class PathTerrainComponent : MonoBehaviour
{
	public abstract IPathTerrain PathTerrain { get; }
}
