/// <summary>
/// Forwards header text, icon, icon label and hide requests to two serialized widgets, skipping
/// each call whose widget is unassigned so a card can omit either one.
/// </summary>
public class MarketCardIconTextStatsHolder : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    protected UILabel _header;

    [UnityEngine.SerializeField]
    protected CityUICenteredIconLabel _iconText;

    public void SetHeaderText(string text)
    {
        if (_header != null)
        {
            _header.text = text;
        }
    }

    public void SetIcon(string spriteName)
    {
        if (_iconText != null)
        {
            _iconText.SetIcon(spriteName);
        }
    }

    public void SetIconLabel(string text)
    {
        if (_iconText != null)
        {
            _iconText.SetText(text);
        }
    }

    public void HideIcon()
    {
        if (_iconText != null)
        {
            _iconText.SetIconShown(false);
            _iconText.SetTextShown(false);
        }
    }

    public void UpdateLayout()
    {
        if (_iconText != null)
        {
            // Call after changing the icon or label to re-centre the pair; the setters above don't
            // do it themselves.
            _iconText.CenterContent();
        }
    }
}
