using UnityEngine;

/// <summary>
/// A tab or toggle that shows one look while active and another while not; its owner sets
/// IsActive.
/// </summary>
public class SVTab : MonoBehaviour
{
	public GameObject activeState;
	public GameObject inactiveState;

	[SerializeField] private bool _isActive;

	public bool IsActive
	{
		get { return _isActive; }
		set
		{
			_isActive = value;
			Refresh();
		}
	}

	private void Awake()
	{
		Refresh();
	}

	private void Refresh()
	{
		if (activeState != null)
		{
			activeState.SetActive(_isActive);
		}
		if (inactiveState != null)
		{
			inactiveState.SetActive(!_isActive);
		}
	}
}
