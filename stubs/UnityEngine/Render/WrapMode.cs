// Stand-in for UnityEngine.WrapMode (engine stand-in): what an animation does past its end.
namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
	}
}
