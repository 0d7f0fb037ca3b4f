/*
 * Grid cell showing one log entry as a label. Clicks go to the listener given to SetListener, and
 * press and hold are ignored. SetAnchor stretches the card across the grid widget. SetSelected
 * switches the background between dark grey and black. SetText restarts a coroutine that sets the
 * widget height at the end of the frame.
 */
using UnityEngine;
using System.Collections;

public class CityLoggingCard : SVTouchGridCell
{
    [SerializeField]
    protected UIWidget _widget;
    [SerializeField]
    protected UILabel _label;
    [SerializeField]
    protected UISprite _background;
    [SerializeField]
    protected int _widgetHeight = 200;

    private ILoggingCardListener _listener;
    private Color32 _defaultColor = new Color32(50, 50, 50, 255);
    private Color32 _selectedColor = new Color32(0, 0, 0, 255);
    
    public string Name
    {
        get;
        set;
    }

    public void SetText(string text)
    {
        _label.text = text;
        // Stopping first leaves only the latest height update pending when the text changes
        // several times in one frame.
        StopAllCoroutines();
        StartCoroutine(UpdateWidget());
    }

    public override void OnPress(bool pressed)
    {
        //for now just ignore it
    }

    public override void OnHeld()
    {
        //for now just ignore it
    }

    public override void OnClick()
    {
        if (_listener != null)
        {
            _listener.OnLoggingCardClick(this);
        }
    }

    public void SetListener(ILoggingCardListener listener)
    {
        _listener = listener;
    }

    public void SetAnchor(UIWidget uiGridWidget)
    {
        if (_widget != null)
        {
            // Relative 0 and 1 pin the left and right edges to the grid widget's edges, so the
            // card spans its full width.
            _widget.leftAnchor.target = uiGridWidget.transform;
            _widget.leftAnchor.relative = 0;
            _widget.rightAnchor.target = uiGridWidget.transform;
            _widget.rightAnchor.relative = 1;
            _widget.ResetAnchors();
            _widget.UpdateAnchors();
        }
    }

    public void SetSelected(bool selected)
    {
        if (selected)
        {
            _background.color = _selectedColor;
        }
        else
        {
           _background.color = _defaultColor;
        }
    }

    /// <summary>
    /// SOME WEIRD BEHAVVIOUR HAPPENING WITH THE CELL PAINTING, TEMP SOLN
    /// </summary>
    /// <returns></returns>
    private IEnumerator UpdateWidget()
    {
        // The height is applied once the frame has finished rendering, not in the same call as the
        // text change.
        yield return new WaitForEndOfFrame();
        _widget.height = _widgetHeight;
    }
}
