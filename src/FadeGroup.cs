using UnityEngine;

/// <summary>
/// Fades everything under its object together: Alpha is applied to every NGUI rect (widget or
/// panel) on it and below it, including ones added later once Alpha is set again.
/// </summary>
public class FadeGroup : MonoBehaviour
{
	[SerializeField] private float _alpha = 1f;

	public float Alpha
	{
		get { return _alpha; }
		set
		{
			_alpha = Mathf.Clamp01(value);
			foreach (UIRect rect in GetComponentsInChildren<UIRect>(true))
			{
				rect.alpha = _alpha;
			}
		}
	}
}
