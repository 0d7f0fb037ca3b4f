using UnityEngine;

/// <summary>
/// Copies the tracked widget's width and/or height onto the updated widget whenever the tracked
/// widget changes.
/// </summary>
[ExecuteInEditMode]
public class CityUITrackWidgetSize : MonoBehaviour 
{
	[SerializeField] protected UIWidget _trackedWidget = null;
	[SerializeField] protected UIWidget _updatedWidget = null;
	
	[SerializeField] protected bool _trackWidth = true;
	[SerializeField] protected bool _trackHeight = true;

	public UIWidget TrackedWidget
	{
		get { return _trackedWidget; }
		set
		{
			// Initialize unhooks the old widget before hooking the new one.
			if (_trackedWidget != value)
			{
				Initialize(value);
			}
		}
	}

	public UIWidget UpdatedWidget
	{
		get { return _updatedWidget; }
		set
		{
			if (_updatedWidget != value)
			{
				_updatedWidget = value;
				UpdateWidget();
			}
		}
	}

	private void OnEnable()
	{
		// Null keeps the current tracked widget, or falls back to the parent's UIWidget.
		Initialize(null);
	}

	private void OnDisable()
	{
		if (_trackedWidget != null)
		{
			_trackedWidget.onChange -= UpdateWidget;
		}
	}

	private void Initialize(UIWidget toTrack)
	{
		// Remove any existing callbacks to a now invalid tracking widget
		if (_trackedWidget != null)
		{
			// Removing and then adding keeps a single subscription across repeated enables.
			_trackedWidget.onChange -= UpdateWidget;
		}

		// Setup the new tracking widget if provided
		if (toTrack != null)
		{
			_trackedWidget = toTrack;
		}
		// Otherwise setup the parent as the new tracking widget if not already set
		else if (_trackedWidget == null)
		{
			Transform parent = gameObject.transform.parent;
			if (parent != null)
			{
				_trackedWidget = parent.gameObject.GetComponent<UIWidget>();
			}
		}
		
		// Setup the new tracking widget's change callback
		if (_trackedWidget != null)
		{
			_trackedWidget.onChange += UpdateWidget;
			UpdateWidget();
		}


		// If the updatedWidget hasn't been set, find it by looking at what's on the same gameobject
		if (_updatedWidget == null)
		{
			// Defaults to the widget on this same object.
			_updatedWidget = gameObject.GetComponent<UIWidget>();
			UpdateWidget();
		}

	}

	// This function will update the current _updatedWidget with the dimensions of the provided widget
	private void UpdateWidget()
	{
		if (_updatedWidget != null && _trackedWidget != null)
		{
			int width = _updatedWidget.width;
			int height = _updatedWidget.height;

			if (_trackWidth)
			{
				width = _trackedWidget.width;
			}

			if (_trackHeight)
			{
				height = _trackedWidget.height;
			}

			// An untracked axis keeps its current size.
			_updatedWidget.SetDimensions(width, height);

			//Really only useful if called within the editor, since otherwise this will be called in LateUpdate before the next frame render
			_updatedWidget.Update();
		}
	}
}
