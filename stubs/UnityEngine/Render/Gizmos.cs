// Stand-in for UnityEngine.Gizmos (engine stand-in): editor debug drawing; there is no editor, so nothing is drawn.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}
	}
}
