/*
 * At Start, adds the referenced SVTouchBehavior to the TouchBehaviors list of the SVTouchDelegate
 * on the same object. Nothing happens when no behavior is assigned.
 */
using UnityEngine;

public class AddTouchBehaviorToDelegateOnStart : MonoBehaviour
{
	[SerializeField]
	protected SVTouchBehavior touchBehaviorComponent;

	[SerializeField]
	protected int insertSelfIntoTouchDelegate = -1;

	// Use this for initialization
	void Start () 
	{
		if(touchBehaviorComponent != null)
		{
			var touchDelegate = GetComponent<SVTouchDelegate>();
			if(touchDelegate == null)
			{
				Debug.LogError("SVTouchDelegate must be present for OpenDialogOnGesture to assign itself to.");
				return;
			}
			
			if(insertSelfIntoTouchDelegate > -1)
			{
				// Clamping keeps Insert in range: index 5 on a 3-entry list becomes 3, the end of
				// the list.
				insertSelfIntoTouchDelegate = Mathf.Min(insertSelfIntoTouchDelegate, touchDelegate.TouchBehaviors.Count);
				touchDelegate.TouchBehaviors.Insert(insertSelfIntoTouchDelegate, touchBehaviorComponent);
			}
			else
			{
				touchDelegate.TouchBehaviors.Add(touchBehaviorComponent);	
			}
		}
	}
}
