using System;
using UnityEngine;

namespace Wellezo.ATF
{
	/// <summary>
	/// An integration test run inside the game (CityDebugHooks adds every concrete subclass in turn
	/// and waits until it is Finished). A test reports its result through Pass or Fail.
	/// PassedIgnoringErrors is that result; Passed also requires, when failOnError is set, that no
	/// error was logged while the test ran.
	/// </summary>
	public abstract class BaseIntegrationTest : MonoBehaviour
	{
		public bool failOnError;

		private DateTime _startTime;

		public bool Finished { get; private set; }

		public bool PassedIgnoringErrors { get; private set; }

		public bool Passed
		{
			get { return PassedIgnoringErrors && (!failOnError || !ErrorsLogged()); }
		}

		protected virtual void Awake()
		{
			_startTime = SVDateTime.Now;
		}

		protected void Pass()
		{
			PassedIgnoringErrors = true;
			Finished = true;
		}

		protected void Fail(string reason)
		{
			Debug.LogError(GetType().Name + " failed: " + reason);
			PassedIgnoringErrors = false;
			Finished = true;
		}

		private bool ErrorsLogged()
		{
			return CityLoggingManager.Instance != null
				&& CityLoggingManager.Instance.GetLogs(1, CityLoggingManager.ERROR_TYPE_LIST, string.Empty, _startTime).Count > 0;
		}
	}
}
