/*
 * Shows exactly the one entry of PanelObjects whose index equals the integer value of the assigned
 * state, and hides all the others.
 */
using UnityEngine;

public class JobBoardPanel : MonoBehaviour
{
    public GameObject[] PanelObjects;
    public enum JobBoardPanelState
    {
        DEFAULT = 0x0,
        AVAILABLE = 0x1,
        READY = 0x02
    }
    protected JobBoardPanelState panelState ;
    public JobBoardPanelState PanelState
    {
        get
        {
            return panelState;
        }
        set
        {
            panelState = value;
            // READY (2) activates element 2 and deactivates the rest; a state value past the end
            // of the array matches no index, so every element is deactivated.
            for (int i = 0; i < PanelObjects.Length; i++)
            {
                if (i == (int)panelState)
                {
                    PanelObjects[i].SetActive (true);
                }
                else
                {
                    PanelObjects[i].SetActive (false);
                }
            }
        }
    }
}
