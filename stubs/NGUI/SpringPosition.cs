// Stand-in for NGUI's SpringPosition (NGUI UI library stand-in): pulls its object towards target a little every
// frame (the faster the higher strength), then switches itself off and calls onFinished once it arrives.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;

	/// <summary>
	/// Called each time the spring arrives.
	/// </summary>
	public OnFinished onFinished;

	private void Update()
	{
		Transform t = transform;
		Vector3 current = worldSpace ? t.position : t.localPosition;
		// The share of the remaining distance covered this frame: 1 - e^(-strength * dt).
		float share = 1f - Mathf.Exp(-strength * Time.deltaTime);
		Vector3 next = Vector3.Lerp(current, target, share);
		bool arrived = (next - target).sqrMagnitude < 0.01f;
		if (arrived)
		{
			next = target;
		}
		if (worldSpace)
		{
			t.position = next;
		}
		else
		{
			t.localPosition = next;
		}
		if (arrived)
		{
			enabled = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}

	/// <summary>
	/// Springs go towards pos (in its parent's space unless worldSpace is set) with the given strength.
	/// </summary>
	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null)
		{
			sp = go.AddComponent<SpringPosition>();
		}
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
