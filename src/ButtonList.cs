using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The buttons of a small dialog, in order, for its opener to hook up.
/// </summary>
public class ButtonList : MonoBehaviour
{
	public List<SVButtonCallDelegate> buttons = new List<SVButtonCallDelegate>();
}
