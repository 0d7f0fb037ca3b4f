/*
 * Spawns _effectPrefab at the building's local position under its parent. It does so either right
 * away or when the box's animation broadcaster fires _eventName, with an optional further delay.
 * With _blockUntilEffectPlays, the stage finishes only once the effect spawns; otherwise it
 * finishes as soon as it runs. OnFinish and OnDestroy stop listening for the event.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>Construction stage for playing a cloud poof or any sort of specified effect.</summary>
public class PlayEffectConstructionStage : ConstructionStage
{
	[SerializeField] protected GameObject _effectPrefab;
	[SerializeField] protected BoxDropConstructionStage _boxDropStage;
	[SerializeField] protected string _eventName;
	[SerializeField] protected float _delay;
	[SerializeField] protected bool _blockUntilEffectPlays;

	private AnimationEventBroadcaster _eventBroadcaster;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		if ( _boxDropStage != null && _boxDropStage.BoxInstance != null && !string.IsNullOrEmpty( _eventName ) )
		{			
			_eventBroadcaster = _boxDropStage.BoxInstance.gameObject.GetComponent<AnimationEventBroadcaster>( );
			// The same method is passed as the callback so that OnFinish can remove it by
			// reference.
			_eventBroadcaster.ListenForEvent( _eventName, PlayEffectAfterDelay );
		}
		else
		{
			PlayEffectAfterDelay( );
		}

		if ( !_blockUntilEffectPlays )
		{
			Finish();
		}
	}

	private void PlayEffectAfterDelay( )
	{
		// delay playing the effect if necessary
		if ( _delay > 0f )
		{
			Invoke( "PlayEffect", _delay );
		}
		else
		{
			PlayEffect( );
		}
	}

	private void PlayEffect()
	{
		// Validate that the building is still there
		if (null == constructableBuilding)
		{
			return; // And no cloud will get played due to that.
		}

		Vector3 position = constructableBuilding.transform.localPosition;
		Transform parent = constructableBuilding.transform.parent;
		GameObject effectObj = SVParticleEffectManager.Instance.Play( parent, _effectPrefab, position, true );
		// The spawned effect is handed to the manager to be destroyed once it completes, so this
		// stage keeps no reference to it.
		SVParticleEffectManager.DestroyEffectWhenComplete( effectObj, 1.0f );

		if ( _blockUntilEffectPlays )
		{
			Finish( );
		}
	}

	protected override void OnFinish()
	{
		if ( _eventBroadcaster != null )
		{
			_eventBroadcaster.StopListeningForEvent( _eventName, PlayEffectAfterDelay );
		}
	}

	private void OnDestroy()
	{
		OnFinish();
	}
}
