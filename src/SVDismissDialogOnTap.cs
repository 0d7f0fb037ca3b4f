/*
 * Closes the linked dialog as cancelled on a tap, unless it is hidden. In strict mode a drag marks
 * the touch as neutralized so the click ending it does nothing, and every click clears that mark.
 */
using UnityEngine;

public class SVDismissDialogOnTap : MonoBehaviour
{
    public GameObject Dialog;
    public bool isStrict;
    private bool isNeutralized = false;

    private void OnDrag()
    {
        this.isNeutralized = true;
    }

    private void OnClick()
    {
        if (this.Dialog != null)
        {
            if (!this.isStrict || !this.isNeutralized)
            {
                SVDialog dialog = this.Dialog.GetComponent<SVDialog>();

                if (dialog != null && !dialog.IsHidden())
                {
                    dialog.CloseDialog(true);
                }
            }
            
            this.isNeutralized = false;
        }
    }
}
