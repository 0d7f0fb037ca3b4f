/*
 * Replays the tween from its beginning every time the object is enabled, not only the first time.
 */
using UnityEngine;

public class UITweenerReplay : MonoBehaviour
{
	[SerializeField]
	protected UITweener _tweener;

	private void Awake()
	{
		if (_tweener == null)
			_tweener = GetComponent<UITweener>();
	}

	private void OnEnable()
	{
		_tweener.ResetToBeginning();
		_tweener.PlayForward();
	}
}
