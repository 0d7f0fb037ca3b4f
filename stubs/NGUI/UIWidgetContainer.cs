// Stand-in for NGUI's UIWidgetContainer (NGUI UI library stand-in): the common base of the components that hold or
// drive widgets (grids, tables, buttons, progress bars).
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
