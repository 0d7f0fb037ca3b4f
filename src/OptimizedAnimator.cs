using UnityEngine;

/// <summary>
/// Plays a pedestrian's clips on its Animation and hides the pedestrian (renderers off, clips
/// stopped) while it is pooled or out of the walk; showing it again resumes the last clip.
/// </summary>
public class OptimizedAnimator : MonoBehaviour
{
	[SerializeField]
	protected Animation _animation;

	private Renderer[] _renderers;
	private string _currentClip;
	private bool _hidden;

	void Awake()
	{
		if (_animation == null)
		{
			_animation = GetComponentInChildren<Animation>();
		}
	}

	/// <summary>
	/// Plays the clip, cross-fading over fadeLength seconds when above 0. A hidden animator
	/// remembers the clip and plays it when shown.
	/// </summary>
	public void Play(string clipName, float fadeLength)
	{
		_currentClip = clipName;
		if (_hidden || _animation == null || string.IsNullOrEmpty(clipName))
		{
			return;
		}
		if (fadeLength > 0f)
		{
			_animation.CrossFade(clipName, fadeLength);
		}
		else
		{
			_animation.Play(clipName);
		}
	}

	public void Hide(bool hide)
	{
		_hidden = hide;
		if (_renderers == null)
		{
			_renderers = GetComponentsInChildren<Renderer>(true);
		}
		for (int i = 0; i < _renderers.Length; i++)
		{
			if (_renderers[i] != null)
			{
				_renderers[i].enabled = !hide;
			}
		}
		if (_animation == null)
		{
			return;
		}
		if (hide)
		{
			_animation.Stop();
		}
		else if (!string.IsNullOrEmpty(_currentClip))
		{
			_animation.Play(_currentClip);
		}
	}
}
