/*
 * Routes touch gestures to scene objects. HandleGesture casts a ray from the main camera through
 * the gesture's screen position and sorts the hits with RaySorter. It then offers the gesture to
 * each hit object's SVTouchDelegate in that order until one accepts it; if none does, a gameboard
 * touch is raised instead. The active controller is published through the static Instance, which
 * is set in OnEnable and cleared whenever the visit mode changes. GestureHitsObject and
 * GestureHitsAnyObject test against a mask the caller passes rather than the interactible mask.
 */
using System;
using UnityEngine;

public class EntityTouchController : MonoBehaviour, IGestureListener 
{
	public static EntityTouchController Instance { get { return _instance; }}

	public TouchInteractionFeedback touchFeedback;

	private static EntityTouchController _instance;
	
	protected LayerMask _interactibleMask;
	public LayerMask InteractibleMask
	{
		get { return _interactibleMask; }
		set { _interactibleMask = value; }
	}
	
    void Awake()
    {
		SVVisitModeManager.VisitModeChanging += OnSwitchCity;
    }

    void OnDestroy()
    {
		SVVisitModeManager.VisitModeChanging -= OnSwitchCity;
	}
	
	void OnEnable()
	{
		// A second controller leaves the first one registered and only logs; Instance is not
		// replaced.
		if ( _instance != null ) {
			Debug.LogError( "Only one instance of EntityTouchController allowed per Entities parent object: " + gameObject.name );
			return;	
		}
			
		_instance = this;
	}

	void OnSwitchCity(bool visitMode)
	{
		// Clearing the instance lets the next controller that is enabled register itself after a
		// mode switch.
		_instance = null;
	}
			
	// Use this for initialization
	void Start () 
	{		
		AssignDefaultLayerMask();
	}

	public void AssignDefaultLayerMask()
	{
		// Combines the bits of five named layers, and HandleGesture's raycast sees only objects on
		// these layers.
		_interactibleMask = 0;
		_interactibleMask |= (1 << LayerMask.NameToLayer( "Entities" ));
		_interactibleMask |= (1 << LayerMask.NameToLayer( "Peep" ));
		_interactibleMask |= (1 << LayerMask.NameToLayer( "ConstructionSite" ));
		_interactibleMask |= (1 << LayerMask.NameToLayer( "Tree" ));
		_interactibleMask |= (1 << LayerMask.NameToLayer( "Water" ));
	}

	public bool GestureHitsObject(SVGestureEvent gesture, GameObject go, LayerMask layerMask)
	{
		bool result = false;

		// Gestures in their End phase, and any type that IsAcceptedGesture rejects, report false
		// without a raycast.
		if ( gesture.Phase != GesturePhase.End && IsAcceptedGesture(gesture) )
		{
			RaycastHit[] hits = GetRaycastHitsFromScreenPos(gesture.Position, layerMask);
			foreach ( RaycastHit hit in hits )
			{
				GameObject hitGo = hit.collider.gameObject;
				if ( hitGo == go )
				{
					result = true;
					break;
				}
			}
		}

		return result;
	}

	public bool GestureHitsAnyObject(SVGestureEvent gesture, LayerMask layerMask)
	{
		bool result = false;

		if ( gesture.Phase != GesturePhase.End && IsAcceptedGesture(gesture) )
		{
			RaycastHit[] hits = GetRaycastHitsFromScreenPos(gesture.Position, layerMask);
			result = hits.Length > 0;
		}
		
		return result;
	}
		
	public bool HandleGestureOnObject(SVGestureEvent gesture, GameObject go)
	{
		bool result = false;

		// In visit mode, VisitState decides whether this object may handle the gesture at all.
		if(SVVisitModeManager.VisitMode && !VisitState.MustHandleGesture(gesture, go))
			return result;

		// An object whose name starts with "collider" is treated as a child collider. Its handler
		// is looked for on the parent, or on the grandparent when the parent has no
		// SVTouchDelegate.
		if(go.name.StartsWith("collider"))
		{
			go = go.transform.parent.gameObject;

			if(go.GetComponent<SVTouchDelegate>() == null)
				go = go.transform.parent.gameObject;
		}

		if ( go != null ) 
		{
			SVTouchDelegate touchDelegate = go.GetComponent<SVTouchDelegate>();
			if ( touchDelegate != null ) 
			{
				result = touchDelegate.OnTouch( gesture );
				if ( result == true ) {
					SVGameNotifications.RaiseTouchedEntity( gesture, go );
				}
			}
		}

		return result;
	}
		
	public bool HandleGesture(SVGestureEvent gesture)
	{
		bool result = false;
	
		// figure out what gesture they panned and see if it hits any of our valid game objects
		if ( gesture is SVTapEvent ||
		     gesture is SVHoldEvent ||
		     gesture is SVFingerUpEvent ||
		     gesture is SVFingerDownEvent ||
		     gesture is SVDragEvent ||
			 gesture is SVFingerHoverEvent)
		{
			RaycastHit[] hits = GetRaycastHitsFromScreenPos(gesture.Position, _interactibleMask);
			// Hits are tried in sorted order, and the first delegate that returns true stops the
			// loop.
			foreach ( RaycastHit hit in hits ) 
			{
				result = HandleGestureOnObject( gesture, hit.collider.gameObject );
				if ( result == true ) {
					break;
				}
			}
			
			if ( result == false ) {
				SVGameNotifications.RaiseTouchedGameboard( gesture );	
			}
		}
		
		return result;
	}

	
	public RaycastHit[] GetRaycastHitsFromScreenPos(Vector2 screenPos, LayerMask layerMask)
	{
		Camera cam = Camera.main;
		
		Ray ray = cam.ScreenPointToRay(screenPos);

		RaycastHit[] result = Physics.RaycastAll(ray, Mathf.Infinity, layerMask);
		
		Array.Sort(result, new RaySorter());
		
		return result;
	}

	public bool IsAcceptedGesture(SVGestureEvent gesture)
	{
		bool result = gesture is SVTapEvent ||
					  gesture is SVHoldEvent ||
					  gesture is SVFingerUpEvent ||
					  gesture is SVFingerDownEvent ||
					  gesture is SVDragEvent;
		
		return result;
	}

}
