/*
 * Keeps the UIWidget on the same object at least _minWidth by _minHeight, checking again on Start,
 * on each widget change and whenever a minimum is set, in the editor as well.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
[ExecuteInEditMode]
public class CityUIMinSize : MonoBehaviour
{
	[SerializeField]protected int _minWidth	= 0;
	[SerializeField]protected int _minHeight = 0;

	public int MinWidth
	{
		get{ return _minWidth; }
		set
		{
			_minWidth = value;
			EnforceWidgetMinimumDimensions();
		}
	}
	
	public int MinHeight
	{
		get{ return _minHeight; }
		set
		{
			_minHeight = value;
			EnforceWidgetMinimumDimensions();
		}
	}
	
	private UIWidget _widget;
	
	private void Awake()
	{
		_widget = gameObject.GetComponent<UIWidget>();
		_widget.onChange += delegate { EnforceWidgetMinimumDimensions(); };
	}
	
	private void Start()
	{
		EnforceWidgetMinimumDimensions();
	}

	public void EnforceWidgetMinimumDimensions()
	{
		// A minimum of zero turns off the check for that axis, and the widget is only ever grown,
		// never shrunk.
		if (_minWidth != 0 && _widget.width < _minWidth)
		{
			_widget.width = _minWidth;
		}
		
		if (_minHeight != 0 && _widget.height < _minHeight)
		{
			_widget.height = _minHeight;
		}
	}
}
