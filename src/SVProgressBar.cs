using System;
using UnityEngine;

/// <summary>
/// A bar for linear progression indication.
/// </summary>
[RequireComponent(typeof(UISlider))]
[RequireComponent(typeof(SVUIFollowTarget))]
public class SVProgressBar : MonoBehaviour
{
	private UISlider _slider;
	private float _totalTime;
	private float _invTotalTime;
	private float _currentTime;
	private Action _callback;

	private void Awake()
	{
		_slider = GetComponent<UISlider>();
	}
	
	/// <summary>
	/// The frame that pushes _currentTime past _totalTime still only sets the slider. The callback
	/// fires on the following frame.
	/// </summary>
	private void Update () 
	{
		// Update progress
		if (_currentTime < _totalTime) {
			// Accumulate
			_currentTime += Time.deltaTime;
			// Update
			_slider.value = _currentTime * _invTotalTime;
		}
		else {
			// Invoke callback
			if (_callback != null) {
				// Destroy is deferred to the end of the frame and Update is not called again, so
				// the callback runs once per bar.
				_callback();
			}
			// Destroy itself
			GameObject.Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Runs from Create right after the bar is spawned. A time of 0 makes Update fire the callback
	/// and destroy the bar on its first frame.
	/// </summary>
	private void Setup(GameObject followGO, float time, Action callback)
	{
		// Timing
		_totalTime = time;
		// Cached reciprocal so each frame multiplies instead of divides.
		_invTotalTime = 1.0f / time;
		_currentTime = 0.0f;
		
		// Progress set to 0 initally
		_slider.value = 0.0f;
		
		// Callback
		_callback = callback;
		
		// Set the target to follow
		GetComponent<SVUIFollowTarget>().Target = followGO.transform;
	}
	
	/// <summary>
	/// Creates a generic progress bar over a gameobject. Explicitly removes itself when the time runs up and invokes
	/// a given callback.
	/// </summary>
	/// <param name="followGO">
	/// GameObject to attach progress bar to (at the base). Progress bar will follow the movement of this gameobject.
	/// </param>
	/// <param name="time">
	/// Progress time.
	/// </param>
	/// <param name="callback">
	/// Callback to be invoked after the progress completes.
	/// </param>
	public static void Create(GameObject followGO, float time, Action callback)
	{
		// Create the progress bar
		SVProgressBar progress = SVUIManager.Instance.CreateUIElement<SVProgressBar>(SVAssetManager.Load<GameObject>("UIPrefabs/ProgressBar"));
		
		// If it was created, setup its properties
		if (progress != null) {
			// Setup is skipped when the UI manager returns null, and the callback then never runs.
			progress.Setup(followGO, time, callback);
		}
	}
}
