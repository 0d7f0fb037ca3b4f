using UnityEngine;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.PerfMetrics
{
	/// <summary>
	/// Measures the game's performance for the track service, under the build it runs: how long
	/// a game load takes (GameLoadStarted to GameLoadEnded, in milliseconds) and, once started,
	/// the frame rate over each minute of play.
	/// </summary>
	public class PerformanceLogger : MonoBehaviour
	{
		private const float kFrameRateWindowSeconds = 60f;

		private string _buildId;
		private bool _running;
		private float _loadStartTime = -1f;
		private float _windowStartTime;
		private int _windowFrames;

		public void SetBuildId(string buildId)
		{
			_buildId = buildId;
		}

		public void StartLogger()
		{
			_running = true;
			_windowStartTime = Time.realtimeSinceStartup;
			_windowFrames = 0;
		}

		public void GameLoadStarted()
		{
			_loadStartTime = Time.realtimeSinceStartup;
		}

		public void GameLoadEnded()
		{
			if (_loadStartTime < 0f)
			{
				return;
			}
			int milliseconds = Mathf.RoundToInt((Time.realtimeSinceStartup - _loadStartTime) * 1000f);
			_loadStartTime = -1f;
			Log(PerfMetric.LoadTime, milliseconds);
		}

		private void Update()
		{
			if (!_running)
			{
				return;
			}
			_windowFrames++;
			float elapsed = Time.realtimeSinceStartup - _windowStartTime;
			if (elapsed >= kFrameRateWindowSeconds)
			{
				Log(PerfMetric.FrameRate, Mathf.RoundToInt(_windowFrames / elapsed));
				_windowStartTime = Time.realtimeSinceStartup;
				_windowFrames = 0;
			}
		}

		private void Log(PerfMetric metric, int value)
		{
			if (!_running)
			{
				return;
			}
			WellezoTrack.Initialize().LogPerf(metric, value, new Taxonomy(_buildId));
		}
	}
}
