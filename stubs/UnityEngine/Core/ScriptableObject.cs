// Stand-in for UnityEngine.ScriptableObject (engine stand-in): a data object that is not part of a scene.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
