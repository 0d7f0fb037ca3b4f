/*
 * Keeps a smoothed frame time and, through a companion FrameRateLabelGUI, controls whether the
 * frame-rate label is shown. Awake adds that component disabled. Setting DrawFrameRate enables it
 * and assigns the top-right default position if none was set. Update folds each unscaled frame
 * delta into the average that fps inverts.
 */
using System.Text;
using System.Collections;
using UnityEngine;

public sealed class FrameRateLabel : MonoBehaviour
{
	private const float kSmoothingFactor = 0.05f;
	private const float kScreenAreaFactor = 0.95f;
	internal const float kLabelWidth = 100.0f;
	internal const float kLabelHeight = 50.0f;
	private float mAverageUpdateDelta;
	private FrameRateLabelGUI _FrameRateLabelGUI;
	private StringBuilder _str = new StringBuilder();
	/// <summary>
	/// (-1,-1) marks an unset position, which OnDrawFrameRate replaces with the default on first
	/// show.
	/// </summary>
	private Vector2 _position = UNINITIALIZED_POSITION;
	public bool enableCorner = true;

	/// <summary>
	/// Accesses the default instance.  
	/// </summary>
	public static FrameRateLabel Instance
	{
		get { return SVSingleton<FrameRateLabel>.Get(); }
	}

	private static Vector2 UNINITIALIZED_POSITION = new Vector2(-1.0f, -1.0f);

	private void Awake()
	{
		_FrameRateLabelGUI = gameObject.AddComponent<FrameRateLabelGUI>();
		_FrameRateLabelGUI.enabled = false;
	}

	public bool DrawFrameRate
	{
		get
		{
			return _FrameRateLabelGUI.enabled;
		}

		set
		{
			_FrameRateLabelGUI.enabled = value;
			if (_FrameRateLabelGUI.enabled)
			{
				OnDrawFrameRate();
			}
		}
	}

	public Vector2 Position
	{
		get
		{
			return _position;
		}
		set
		{
			_position = value;
		}
	}

	public float ScreenRight
	{
		get
		{
			// Subtracting the label width keeps the whole label on screen, e.g. 1920 - 100 = 1820.
			return Screen.width - kLabelWidth;
		}
	}

	public float ScreenBottom
	{
		get
		{
			return Screen.height - kLabelHeight;
		}
	}

	public float ScreenLeft
	{
		get
		{
			return (0.0f);
		}
	}

	public float ScreenTop
	{
		get
		{
			return (0.0f);
		}
	}


	// used to calculate the default position
	public Vector2 GetDefaultPosition()
	{
		return new Vector2(ScreenRight, ScreenTop);
	}

	public float fps
	{
		get
		{
			// Inverts the average delta. Before any Update has run the average is zero, so float
			// division yields infinity.
			return 1.0f / mAverageUpdateDelta;
		}
	}

	/// <summary>
	/// Sets the default position if none has been set yet.
	/// </summary>
	private void OnDrawFrameRate()
	{
		if (_position == UNINITIALIZED_POSITION)
		{
			_position = GetDefaultPosition();
		}
	}

	internal void DoGUI()
	{
	}

	/// <summary>
	/// Unity layer:  Once per frame update.
	/// </summary>
	private void Update()
	{		
		float updateDelta = Time.unscaledDeltaTime;
		// Exponential moving average, new = 0.95·old + 0.05·delta, so a steady 0.02 s frame pulls
		// the average toward 0.02 and fps toward 50.
		mAverageUpdateDelta = kScreenAreaFactor * mAverageUpdateDelta + kSmoothingFactor * updateDelta;
	}
}

public class FrameRateLabelGUI : MonoBehaviour
{
	private FrameRateLabel _FrameRateLabel;
	private WaitForSeconds _wait = new WaitForSeconds(0.2f);

	private void Awake()
	{
		_FrameRateLabel = GetComponent<FrameRateLabel>();
	}

	private IEnumerator UpdateCoroutine()
	{
		while (true)
		{
			_FrameRateLabel.DoGUI();
			yield return _wait;
		}
	}
}
