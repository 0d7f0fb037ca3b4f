/*
 * Shows a full-screen card while a neighbor visit loads, welcoming the player to a friend's city
 * or back to their own. The caller must run Setup first, because it picks the timings and fills
 * the labels that Start and Update then use. Start hides the HUD and fades the widget in. Update
 * waits until loading has finished and the minimum time has passed, then fades out and closes the
 * dialog. OnDestroy brings the HUD back.
 */
using ExternalDependency;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

[RequireComponent(typeof(SVDialog))]
public class VisitTransitionDialog : MonoBehaviour
{
	public float MinOpenTime = 2.5f;

	public float FadeInTime = 0.3f;

	public float FadeOutTime = 0.4f;

	public float ReturnHomeMinOpenTime = 1f;

	public float ReturnHomeFadeInTime = 0.3f;

	public float ReturnHomeFadeOutTime = 0.3f;

	public UILabel WelcomeLabel;

	public UILabel PlayerNameLabel;

	public UILabel CityNameLabel;

	public UILabel PopulationLabel;

	public GameObject BottomContainer;

	public GameObject MiniProfileContainer;

	public GameObject MiniProfilePrefab;

	private float _minOpenTime;

	private float _fadeInTime;

	private float _fadeOutTime;

	private float _endTime;

	private bool _closing;

	private UIFullScreenWidget _fsWidget;

	public void CloseDialog()
	{
		GetComponent<SVDialog>().CloseDialog(isCancel: false);
	}

	public void Setup(Friend friend)
	{
		_fsWidget = GetComponentInChildren<UIFullScreenWidget>();
		// A null friend or the player's own ID counts as returning home.
		if (friend == null || friend.PlayerID == SVGameManager.PlayerIDString)
		{
			_minOpenTime = ReturnHomeMinOpenTime;
			_fadeInTime = ReturnHomeFadeInTime;
			_fadeOutTime = ReturnHomeFadeOutTime;
			WelcomeLabel.text = ZLoc.T("Dialogs", "NeighborVisit_ReturningHome", null);
			CityNameLabel.text = PlayerManager.Instance.CityName;
			PlayerNameLabel.gameObject.SetActive(value: false);
			PopulationLabel.text = ZLoc.T2("Dialogs", "Amount", new object[] { "amount", InventoryHelper.Population });
			MiniProfileContainer.SetActive(value: false);
			if (_fsWidget != null)
			{
				// With a zero minimum, only the end of loading holds the dialog open.
				_minOpenTime = 0f;
				_fsWidget.gameObject.SetActive(value: false);
			}
		}
		else
		{
			_minOpenTime = MinOpenTime;
			_fadeInTime = FadeInTime;
			_fadeOutTime = FadeOutTime;
			WelcomeLabel.text = ZLoc.T("Dialogs", "NeighborVisit_WelcomeTo", null);
			CityNameLabel.text = friend.CityName;
			// When a gender is set, the TwoStrings format joins it after the anonymous name.
			PlayerNameLabel.text = ((!string.IsNullOrEmpty(friend.Gender)) ? ZLoc.T2("Dialogs", "TwoStrings", new object[]
			{
				"first", friend.AnonymousName,
				"second", PlayerManager.GetLocalizedGender(friend.Gender, false)
			}) : friend.AnonymousName);
			PopulationLabel.text = ZLoc.T2("Dialogs", "Amount", new object[] { "amount", friend.Population });
			GameObject gameObject = NGUITools.AddChild(MiniProfileContainer, MiniProfilePrefab);
			MiniProfile component = gameObject.GetComponent<MiniProfile>();
			component.SetupWithPlayer(friend.PlayerID, false, true, true, false, null, null, null, null);
		}
	}

	private void Start()
	{
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
		// Example: a minimum of 2.5 s starting at time 10 gives an end time of 12.5.
		_endTime = Time.time + _minOpenTime;
		_fsWidget.alpha = 0f;
		ZTween.FadeTo(_fsWidget.gameObject, 1f, _fadeInTime, ZTween.Ease.Linear, 0f, null, null);
	}

	private void OnDestroy()
	{
		// Undoes the HUD dispersal raised in Start.
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
	}

	private void Update()
	{
		if (!_closing && !SVVisitModeManager.VisitModeLoading && !(Time.time < _endTime))
		{
			// Setting this flag keeps later frames from starting a second fade-out or close.
			_closing = true;
			ZTween.FadeTo(_fsWidget.gameObject, 0f, _fadeOutTime, ZTween.Ease.Linear, 0f, delegate
			{
				CloseDialog();
			}, null);
		}
	}
}
