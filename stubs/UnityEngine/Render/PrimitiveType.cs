// Stand-in for UnityEngine.PrimitiveType (engine stand-in): the shapes GameObject.CreatePrimitive makes.
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Quad = 5,
	}
}
