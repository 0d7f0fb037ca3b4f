/*
 * Shows an IBoostable's countdown as a progress bar that fills toward 1, with a label for the
 * seconds remaining. Init stores the boostable and calls StartTween. StartTween builds a linear
 * ZTween sequence that lasts TimeLeft seconds, and its init, update and end callbacks drive the
 * bar, the label and Finished. The tween is rebuilt on resume from pause, on re-enable after a
 * disable, and whenever the displayed time runs more than a second ahead of the boostable's
 * TimeLeft. OnDisable discards the tween.
 */
using UnityEngine;

public class GuitarPickBoostable : MonoBehaviour
{
    [SerializeField]
    protected UIProgressBar _progressBar;
    [SerializeField]
    protected UILabel _timeLabel;
    [SerializeField]
    protected UILabel _stateLabel;
    [SerializeField]
    protected UISprite _icon;

    private IBoostable _boostable;
    /// <summary>
    /// Divisor for the time-left ratio; StartTween raises it to TimeLeft whenever TimeLeft exceeds
    /// TotalTime.
    /// </summary>
    private float _totalTime;
    private ZTween.Sequence _progressTweener;

    /// <summary>
    /// Cleared by Init and set only by EndTween, when a tween runs to its end.
    /// </summary>
    public bool Finished { get; private set; }

    public void Init(IBoostable boostableController)
    {
        _boostable = boostableController;
        _totalTime = _boostable.TotalTime();
        Finished = false;
        StartTween();
    }

    public void SetIcon(string spriteName)
    {
        if (_icon != null)
        {
            UIHelper.SetIcon(_icon, spriteName);
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            // On resume, the tween is rebuilt from the boostable's current TimeLeft instead of
            // carrying on from where it was.
            StartTween();
        }
    }

    private void OnEnable()
    {
        // Re-enabling a component that was already initialized restarts it after OnDisable dropped
        // the tween; before the first Init, _boostable is null and nothing happens.
        if (_progressTweener == null && _boostable != null)
        {
            Init(_boostable);
        }
    }

    private void OnDisable()
    {
        if (_progressTweener != null)
        {
            _progressTweener.Reset();
            _progressTweener = null;
        }
    }

    private void StartTween()
    {
        if (_progressTweener != null)
        {
            _progressTweener.Reset();
            _progressTweener = null;
        }
        float timeLeft = _boostable.TimeLeft();
        // With TimeLeft 30 and TotalTime 120, _totalTime is 120, and InitTween starts the bar at 1
        // - 30/120 = 0.75.
        _totalTime = Mathf.Max(timeLeft, _boostable.TotalTime());
        if (_stateLabel != null)
        {
            _stateLabel.text = Wellezo.Dravalin.ZLocalization.ZLoc.T("Tooltips", "Boost_Active");
        }
        _progressTweener = ZTween.CreateSequence(true);
        // The bar runs from InitTween's start value to 1 over timeLeft seconds.
        _progressTweener.Custom(gameObject, 1f, timeLeft, InitTween, UpdateTween, ZTween.Ease.Linear, 0f, EndTween);
    }

    private object InitTween(GameObject go, object to)
    {
        float ratio = _boostable.TimeLeft() / _totalTime;
        // Clamped at 0, so a TimeLeft larger than _totalTime cannot start the bar below empty.
        return Mathf.Max(1f - ratio, 0f);
    }

    private void UpdateTween(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio)
    {
        float start = (float) from;
        _progressBar.value = Mathf.Lerp(start, 1f, ratio);
        // The label shows seconds derived from the bar: at a value of 0.8 with a total of 120, it
        // shows ceil(0.2 * 120) = 24.
        int time = Mathf.CeilToInt((1f - _progressBar.value) * _totalTime);
        _timeLabel.text = SVTime.SecondsAsFormattedString(time);
        // Resyncs when the shown time exceeds the real TimeLeft by more than one second; a shown
        // 24 against a TimeLeft of 20 restarts the tween.
        if (time - _boostable.TimeLeft() > 1)
        {
            StartTween();
        }
    }

    private void EndTween(object param)
    {
        Finished = true;
        // Cleared so that a later OnEnable can restart the tween.
        _progressTweener = null;
    }

    public void HideProgressBar()
    {
        // Only the bar's widgets are hidden; the tween still updates the value and the time label.
        if (_progressBar != null)
        {
            if (_progressBar.foregroundWidget != null)
            {
                _progressBar.foregroundWidget.gameObject.SetActive(false);
            }
            if (_progressBar.backgroundWidget != null)
            {
                _progressBar.backgroundWidget.gameObject.SetActive(false);
            }
        }
    }
}
