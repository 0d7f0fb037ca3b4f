using UnityEngine;

/// <summary>
/// Shows a blurred copy of the game behind dialogs that ask for it. Requests are counted: the blur
/// stays while any dialog that showed it has not hidden it. The blur itself is the blurObject
/// (shown or hidden); nothing is drawn in this build. It lives on the UI root, added on first use.
/// </summary>
public class UIBlurManager : MonoBehaviour
{
	private static UIBlurManager _instance;

	public GameObject blurObject;

	private int _requests;

	public static UIBlurManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<UIBlurManager>();
				if (_instance == null && SVUIManager.Instance != null)
				{
					_instance = SVUIManager.Instance.gameObject.AddComponent<UIBlurManager>();
				}
			}
			return _instance;
		}
	}

	public bool IsBlurred
	{
		get { return _requests > 0; }
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void ShowBlurredBackground()
	{
		_requests++;
		Refresh();
	}

	public void HideBlurredBackground()
	{
		if (_requests > 0)
		{
			_requests--;
		}
		Refresh();
	}

	private void Refresh()
	{
		if (blurObject != null)
		{
			blurObject.SetActive(_requests > 0);
		}
	}
}
