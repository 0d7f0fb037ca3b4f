using UnityEngine;

/// <summary>
/// Draws this object's renderer in a chosen render queue plus an offset, by setting the queue of
/// the renderer's own material when started and whenever the base queue is changed.
/// </summary>
public class RenderQueueOffset : MonoBehaviour
{
	public enum RenderQueue
	{
		Geometry = 2000,
		Transparent = 3000
	}

	[SerializeField]
	protected RenderQueue _baseQueue = RenderQueue.Geometry;

	[SerializeField]
	protected int _offset;

	public RenderQueue BaseQueue
	{
		get { return _baseQueue; }
		set
		{
			_baseQueue = value;
			Apply();
		}
	}

	void Start()
	{
		Apply();
	}

	private void Apply()
	{
		Renderer targetRenderer = GetComponent<Renderer>();
		if (targetRenderer != null && targetRenderer.material != null)
		{
			targetRenderer.material.renderQueue = (int)_baseQueue + _offset;
		}
	}
}
