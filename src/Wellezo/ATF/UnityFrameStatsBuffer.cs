using UnityEngine;

namespace Wellezo.ATF
{
	/// <summary>
	/// Frame statistics of the renderer for the debug stats, read from the engine when asked: frame times
	/// (seconds) over the last frames the engine timed, and what the current view draws (one draw call per
	/// visible renderer, none batched, with its mesh's triangles and vertices).
	/// </summary>
	public struct UnityFrameStatsBuffer
	{
		private const uint kFrames = 30;

		public float frametimeMin { get { return FrameTimes(0); } }
		public float frametimeMax { get { return FrameTimes(1); } }
		public float frametimeAvg { get { return FrameTimes(2); } }
		public int drawCallCount { get { return Drawn(0); } }
		public int batchedDrawCallCount { get { return 0; } }
		public float drawCallTime { get { return 0f; } }
		public int triCount { get { return Drawn(1); } }
		public int vertCount { get { return Drawn(2); } }

		// 0: the shortest frame, 1: the longest, 2: the mean.
		private static float FrameTimes(int which)
		{
			FrameTimingManager.CaptureFrameTimings();
			FrameTiming[] timings = new FrameTiming[kFrames];
			uint count = FrameTimingManager.GetLatestTimings(kFrames, timings);
			double min = 0, max = 0, sum = 0;
			for (int i = 0; i < count; i++)
			{
				double seconds = timings[i].cpuFrameTime / 1000.0;
				min = (i == 0 || seconds < min) ? seconds : min;
				max = (i == 0 || seconds > max) ? seconds : max;
				sum += seconds;
			}
			return (float)(which == 0 ? min : (which == 1 ? max : (count > 0 ? sum / count : 0)));
		}

		// 0: draw calls, 1: triangles, 2: vertices.
		private static int Drawn(int which)
		{
			int total = 0;
			foreach (Renderer renderer in Object.FindObjectsOfType<Renderer>())
			{
				if (!renderer.isVisible)
				{
					continue;
				}
				MeshFilter filter = renderer.GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				total += which == 0 ? 1 : (mesh == null ? 0 : (which == 1 ? mesh.triangles.Length / 3 : mesh.vertexCount));
			}
			return total;
		}
	}
}
