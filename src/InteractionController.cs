/*
 * Runs one Interaction at a time on its game object, with a first-in first-out queue of pending
 * ones. Each run first waits briefly for a ModelReference and a PeepAnimationController on the
 * same object to be ready, then runs the interaction's coroutine. Cleanup then calls Exit, raises
 * the completion event, invokes the per-run callback and starts the next queued interaction.
 * Starting a new interaction while one runs stops and cleans up the old one first, and a replacing
 * flag keeps that cleanup from pulling from the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteractionController : MonoBehaviour
{
	public delegate void InteractionCompleteHandler(Interaction interaction, GameObject actor);
	public event InteractionCompleteHandler InteractionComplete;

	private Interaction _currentInteraction = null;
	public Interaction CurrentInteraction { get { return _currentInteraction; } }
	
	private Action<Interaction, GameObject> _currentOnComplete = null;

	/// <summary>
	/// Queue entry pairing an interaction with its completion callback.
	/// </summary>
	private struct InteractionSpec
	{
		public InteractionSpec(Interaction interaction, Action<Interaction, GameObject> onComplete)
		{
			i = interaction;
			onC = onComplete;
		}
		
		public Interaction i;
		public Action<Interaction, GameObject> onC;
	}

	private List<InteractionSpec> _queuedInteractions = null; 

	/// <summary>
	/// True only while RunInteraction stops the current interaction, so the cleanup it triggers
	/// does not start a queued one over the new one.
	/// </summary>
	private bool _replacingInteraction = false;
	
	public virtual void Awake()
	{
		_queuedInteractions = new List<InteractionSpec>();
	}
	
	public bool RunInteraction( Interaction interaction, Action<Interaction, GameObject> onComplete = null, bool doCallback = true)
	{
		// With doCallback false only the old interaction's onComplete is skipped; its Exit and the
		// InteractionComplete event still run.
		if (_currentInteraction != null)
		{
			_replacingInteraction = true;
			Stop(doCallback);
			_replacingInteraction = false;
		}
		
		_currentInteraction = interaction;
		_currentOnComplete = onComplete;

		StartCoroutine(RunInteractionInternal(interaction, onComplete));
		
		return true;
	}

	public void ClearInteractions()
	{
		_queuedInteractions.Clear();
	}
	
	public void Stop( bool doCallback = true)
	{
		// Stops every coroutine on this component, including the readiness waits and the
		// interaction's own Run coroutine.
		StopAllCoroutines();
		if (_currentInteraction != null)
			InteractionCleanup(doCallback);
	}
	
	public void EnqueueInteraction( Interaction interaction, Action<Interaction, GameObject> onComplete = null)
	{
		_queuedInteractions.Add(new InteractionSpec(interaction, onComplete));
		// Starts right away when idle; otherwise the entry waits for the current interaction's
		// cleanup.
		if (_currentInteraction == null)
		{
			RunNextInteraction();
		}
	}
	
	private IEnumerator RunInteractionInternal( Interaction interaction, Action<Interaction, GameObject> onComplete )
	{
		// Check for ModelReference on us
		ModelReference modelRef = GetComponent<ModelReference>();
		if (modelRef != null)
		{
			// If we have one, wait until the model is actually setup in place
			int numFramesWaitedForModel = 0;
			// Waits at most 10 frames, then logs an error and runs the interaction anyway.
			while (!modelRef.IsModelInstantiated && numFramesWaitedForModel < 10 /* Don't lock up forever just because it's impossible that the model gets set up for whatever reason. If we get into this situation, log an error */)
			{
				yield return null;
				numFramesWaitedForModel++;
			}

			if (numFramesWaitedForModel >= 10)
			{
				var debugMsg = string.Format("Waited {0} frames for the {1} model to be instantiated, but it never happened. Proceeding with running {2} interaction" , numFramesWaitedForModel, gameObject.name, interaction.GetType().Name);
				Debug.LogError(debugMsg);	
			}
		}

		// same for anim controller
		PeepAnimationController animController = GetComponent<PeepAnimationController>();
		if (animController != null)
		{
			int numFramesWaitedForAnimController = 0;
			while (!animController.IsInitialized && numFramesWaitedForAnimController < 10 /* Don't lock up forever just because it's impossible that the animController gets set up for whatever reason. If we get into this situation, log an error */)
			{
				yield return null;
				numFramesWaitedForAnimController++;
			}
			
			if (numFramesWaitedForAnimController >= 10)
			{
				var debugMsg = string.Format("Waited {0} frames for the {1} anim controller to be initialized, but it never happened. Proceeding with running {2} interaction" , numFramesWaitedForAnimController, gameObject.name, interaction.GetType().Name);
				Debug.LogError(debugMsg);
			}
		}
		
		// This cleanup runs only on normal completion, because a stopped coroutine never reaches
		// it; that is why Stop calls the cleanup itself.
		yield return StartCoroutine(interaction.Run(this));
		InteractionCleanup();
	}
	
	private void InteractionCleanup( bool doCallback = true )
	{
		// Store the current interaction so that we can null it out in preparation for
		// the next one to run, and still have our data when firing the complete callback.
		var runningInteraction = _currentInteraction;
		var runningInteractionCallback = _currentOnComplete;

		_currentInteraction = null;
		_currentOnComplete = null;

		if (runningInteraction != null)
		{
			// The order is Exit, then the event, then the callback, so listeners see the
			// interaction after it has exited.
			runningInteraction.Exit();

			// for backwards compatibility - keep it just in case
			if (InteractionComplete != null)
			{
				InteractionComplete(runningInteraction, gameObject);
			}

			if (runningInteractionCallback != null)
			{
				if (doCallback)
				{
					runningInteractionCallback (runningInteraction, gameObject);
				}
			}
		}
		
		// Every finished interaction pulls the next queued one, which keeps the queue draining
		// without anything else driving it.
		RunNextInteraction();
	}
	
	private bool RunNextInteraction()
	{
		if (!_replacingInteraction && _queuedInteractions.Count > 0)
		{
			var spec = _queuedInteractions[0];
			// The front entry comes off first, keeping first-in first-out order.
			_queuedInteractions.RemoveAt(0);
			return RunInteraction(spec.i, spec.onC);
		}
		return false;
	}
}
