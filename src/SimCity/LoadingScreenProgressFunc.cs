/*
 * Reports loading progress with a locKey, a float amount and params replacements.
 */
using UnityEngine;

namespace SimCity
{
	public delegate void LoadingScreenProgressFunc(string locKey, float progress, params object[] replacements);
}
