using UnityEngine;

namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// The component whose frames drive the coroutines begun through Coroutines. It carries no
	/// behaviour of its own.
	/// </summary>
	public class CoroutineRunner : MonoBehaviour
	{
	}
}
