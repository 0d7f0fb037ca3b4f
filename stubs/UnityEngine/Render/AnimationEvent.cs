// Stand-in for UnityEngine.AnimationEvent (engine stand-in): a named call at a time in an AnimationClip, with
// its parameters. Clips keep their events; nothing is animated, so none is called.
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName { get; set; } = "";
		public string stringParameter { get; set; } = "";
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public float time { get; set; }
	}
}
