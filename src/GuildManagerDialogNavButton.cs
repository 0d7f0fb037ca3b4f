/*
 * Forwards clicks to the nearest GuildManagerDialog on this object or an ancestor, which switches
 * to TargetPanel and refreshes it.
 */
using System;
using UnityEngine;

public class GuildManagerDialogNavButton : MonoBehaviour
{
    public SVButtonCallDelegate Button;
    public GuildBasePanel TargetPanel;

    private GuildManagerDialog Manager;

    private void Awake()
    {
        // find manager, which we expect to be an ancestor:
        for(GameObject go = gameObject; go != null; go = go.transform.parent != null ? go.transform.parent.gameObject : null)
        {
            // Assigning inside the test keeps the closest match; with no match Manager stays null
            // and clicks are ignored.
            if((Manager = go.GetComponent<GuildManagerDialog>()) != null)
            {
                break;
            }
        }

        Button.Clicked += Button_Clicked;
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        if (Manager != null)
        {
            Manager.OnNavButtonClicked(this, TargetPanel);
        }
    }

}
