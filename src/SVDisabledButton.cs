/*
 * Shows a button as enabled or disabled: setting ButtonEnabled stores the state, switches the
 * optional collider so a disabled button takes no touches, and passes the value to
 * BackgroundEnabled.
 */
using UnityEngine;

public class SVDisabledButton : MonoBehaviour
{
    public GameObject EnabledBackground;
    public GameObject DisabledBackground;
    public BoxCollider buttonCollider;
    private bool _enabled = true;

    public bool ButtonEnabled
    {
        get
        {
            return this._enabled;
        }

        set
        {
            this._enabled = value;

            if (this.buttonCollider != null)
            {
                this.buttonCollider.enabled = this._enabled;
            }

            this.BackgroundEnabled = this._enabled;
        }
    }

    /// <summary>
    /// Write-only: true activates EnabledBackground and deactivates DisabledBackground, false does
    /// the reverse, and an unset object is skipped.
    /// </summary>
    public bool BackgroundEnabled
    {
        set
        {
            if (this.EnabledBackground != null)
            {
                this.EnabledBackground.SetActive(value);
            }

            if (this.DisabledBackground != null)
            {
                this.DisabledBackground.SetActive(!value);
            }
        }
    }
}
