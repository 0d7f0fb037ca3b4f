// Stand-in for UnityEngine.KeyCode (engine stand-in): the keys the code reads.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		D = 100,
	}
}
