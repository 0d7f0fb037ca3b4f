using UnityEngine;

namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// Creates the host object "Coroutines" (kept across scene loads) and the runner on it.
	/// </summary>
	public class CoroutinesLocator : ICoroutinesLocator
	{
		public const string HostObjectName = "Coroutines";

		private readonly Coroutines _coroutines;

		public CoroutinesLocator()
		{
			GameObject host = new GameObject(HostObjectName);
			Object.DontDestroyOnLoad(host);
			_coroutines = new Coroutines(host.AddComponent<CoroutineRunner>());
		}

		public Coroutines Coroutines
		{
			get { return _coroutines; }
		}
	}
}
