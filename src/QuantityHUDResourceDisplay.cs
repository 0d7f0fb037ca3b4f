/*
 * Shows a current/max quantity as a localized label and a progress bar, skipping whichever is
 * unassigned.
 */
using Wellezo.Dravalin.ZLocalization;
using UnityEngine;

public class QuantityHUDResourceDisplay : MonoBehaviour
{
  public UILabel QuantityLabel;
  public UIProgressBar QuantityBar;

  public void UpdateQuantity(int current, int max, float barProgress)
  {
    if (QuantityLabel != null)
    {
      string formattedString = ZLoc.T2("Dialogs", "CityInventory_Total", "current", current, "max", max);
      QuantityLabel.text = formattedString;
    }

    if (QuantityBar != null)
    {
      QuantityBar.value = barProgress;
    }
  }

  public void UpdateQuantity(int current, int max)
  {
    // For example, 30 of 120 gives 0.25. Because the division is done in floating point, a max of
    // 0 gives infinity or NaN instead of throwing.
    float barProgress = (float)current / max;
    UpdateQuantity(current, max, barProgress);
  }
}
