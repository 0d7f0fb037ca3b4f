using UnityEngine;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Tracks whether the application is shutting down, so components torn down by the quit can
	/// skip work (a dialog destroyed then does not start closing). Any instance in the scene sets
	/// the flag when the application quits.
	/// </summary>
	public class DRAVALINComponent : MonoBehaviour
	{
		public static bool isApplicationQuitting;

		protected virtual void OnApplicationQuit()
		{
			isApplicationQuitting = true;
		}
	}
}
