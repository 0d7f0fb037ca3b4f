using System.Collections;
using UnityEngine;

/// <summary>
/// The HUD button that opens and closes the neighbour bar: the player list with its tabs
/// (NeighborBarTab), each tab showing its own NeighborBarPanel. A click toggles the bar. Opening it
/// selects the first tab; selecting a tab fills that tab's panel with its players. The bar starts
/// closed.
/// </summary>
public class ButtonOpenNeighborBar : MonoBehaviour
{
	public GameObject NeighborBar;

	/// <summary>How long an animated close shrinks the bar before it is hidden.</summary>
	public float CloseSeconds = 0.25f;

	private NeighborBarTab[] _tabs = new NeighborBarTab[0];
	private Coroutine _closing;
	private Vector3 _barScale = Vector3.one;

	private void Awake()
	{
		if (NeighborBar == null)
		{
			return;
		}
		_barScale = NeighborBar.transform.localScale;
		_tabs = NeighborBar.GetComponentsInChildren<NeighborBarTab>(true);
		foreach (NeighborBarTab tab in _tabs)
		{
			tab.Selected += OnTabSelected;
		}
		NeighborBar.SetActive(false);
	}

	private void OnDestroy()
	{
		foreach (NeighborBarTab tab in _tabs)
		{
			if (tab != null)
			{
				tab.Selected -= OnTabSelected;
			}
		}
	}

	/// <summary>
	/// NGUI sends OnClick to the object with the collider.
	/// </summary>
	private void OnClick()
	{
		if (NeighborBar == null)
		{
			return;
		}
		if (NeighborBar.activeSelf && _closing == null)
		{
			CloseNeighorBar(true);
		}
		else
		{
			OpenNeighborBar();
		}
	}

	private void OpenNeighborBar()
	{
		StopClosing();
		NeighborBar.SetActive(true);
		if (_tabs.Length > 0)
		{
			_tabs[0].Select();
		}
	}

	/// <summary>
	/// Hides the bar, at once or, with animate, after shrinking it over CloseSeconds.
	/// </summary>
	public void CloseNeighorBar(bool animate)
	{
		if (NeighborBar == null || !NeighborBar.activeSelf)
		{
			return;
		}
		StopClosing();
		if (animate && CloseSeconds > 0f && gameObject.activeInHierarchy)
		{
			_closing = StartCoroutine(ShrinkAndHide());
		}
		else
		{
			NeighborBar.SetActive(false);
		}
	}

	private IEnumerator ShrinkAndHide()
	{
		Transform bar = NeighborBar.transform;
		float start = Time.time;
		while (Time.time - start < CloseSeconds)
		{
			bar.localScale = Vector3.Lerp(_barScale, Vector3.zero, (Time.time - start) / CloseSeconds);
			yield return null;
		}
		NeighborBar.SetActive(false);
		bar.localScale = _barScale;
		_closing = null;
	}

	private void StopClosing()
	{
		if (_closing != null)
		{
			StopCoroutine(_closing);
			_closing = null;
			NeighborBar.transform.localScale = _barScale;
		}
	}

	private void OnTabSelected(NeighborBarTab tab)
	{
		NeighborBarPanel panel = tab.GetComponentInChildren<NeighborBarPanel>(true);
		if (panel != null)
		{
			panel.Setup(tab);
		}
	}
}
