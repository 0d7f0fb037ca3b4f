// Stand-in for UnityEngine.FrameTimingManager and FrameTiming (engine stand-in): the player loop times each frame
// on the wall clock (the stand-in's own work per frame, since it draws nothing, the GPU time is 0);
// CaptureFrameTimings takes the frames timed so far, newest first, for GetLatestTimings to hand out.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct FrameTiming
	{
		// Milliseconds.
		public double cpuFrameTime;
		public double gpuFrameTime;
	}

	public static class FrameTimingManager
	{
		private const int kKeptFrames = 60;
		private static readonly List<FrameTiming> s_timed = new List<FrameTiming>();
		private static FrameTiming[] s_captured = new FrameTiming[0];

		public static void CaptureFrameTimings()
		{
			s_captured = s_timed.ToArray();
			System.Array.Reverse(s_captured);
		}

		public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings)
		{
			int count = System.Math.Min(System.Math.Min((int)numFrames, s_captured.Length), timings == null ? 0 : timings.Length);
			System.Array.Copy(s_captured, timings ?? new FrameTiming[0], count);
			return (uint)count;
		}

		// Engine stand-in API: the player loop reports each frame's time.
		internal static void Record(double milliseconds)
		{
			FrameTiming timing = new FrameTiming();
			timing.cpuFrameTime = milliseconds;
			s_timed.Add(timing);
			if (s_timed.Count > kKeptFrames)
			{
				s_timed.RemoveAt(0);
			}
		}

		internal static void ResetStatics()
		{
			s_timed.Clear();
			s_captured = new FrameTiming[0];
		}
	}
}
