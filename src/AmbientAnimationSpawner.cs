/*
 * Spawns one reusable actor from a prefab under this object at random times once entity loading
 * has finished, fades it in, and plays either a stationary animation or a random wander until it
 * is tapped or Duration runs out. Start waits for the chunk manager's load event, then
 * CheckAndSpawn loops forever and calls SpawnAndStartAnimation when the chance roll passes. A
 * spawn subscribes to taps and starts the timeout coroutine; the tap handler and the timeout each
 * clear _isPlaying, unsubscribe and fade out into OnFadeDone. Tap XP is rate-limited through a
 * static counter shared by every spawner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmbientAnimationSpawner : MonoBehaviour
{
    public GameObject Prefab;
    public string StationaryAnimMapping = string.Empty;
    public Vector2 WanderRange = new Vector2(100f,100f);
    public int Duration = 120;
    public int Interval = 500;
    public float Chance = 1;
    public bool CanTap = true;
    public bool IsStationary = false;

    private GameObject _actor = null;
    private PeepInteractionController _controller;
    private bool _isPlaying = false;
    /// <summary>
    /// Static, so the total is shared by all spawners, and it is only ever incremented here.
    /// </summary>
    public static int xpCollected = 0;
    private long _startTime;
    
    /// <summary>
    /// Ceiling in XP per minute, measured against the time since this spawner's Start.
    /// </summary>
    private const float xpPerMinLimit = 0.2f;

    void Start()
    {
        
        _startTime = SVTime.CurrentUnix();
        
        if(SVEntityChunkManager.AllEntitiesLoaded){
            OnLoadComplete();
        }
        else {
            SVEntityChunkManager.LoadAddedEntitiesComplete += OnLoadComplete;
        }
    }

    void OnLoadComplete(){
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnLoadComplete;
        // Unity's overloaded null check keeps a destroyed component, still reached through the
        // static event, from starting a coroutine.
        if(this!=null && gameObject.activeInHierarchy){
            StartCoroutine(CheckAndSpawn());
        }
    }

    void OnDestroy()
    {
        // Removes static references so a destroyed spawner is not called; removing a handler that
        // was never added does nothing.
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnLoadComplete;
        PeepTouchListener.OnTapPeep -= HandleOnTapPeep;
    }

    IEnumerator CheckAndSpawn()
    {
        while (true)
        {
            // The integer Range excludes its maximum, so each cycle waits 5 to 49 seconds before
            // the roll and then Interval more seconds.
            int randomStagger = UnityEngine.Random.Range(5,50);
            yield return new WaitForSeconds(randomStagger);
            // Skipped while an actor is still playing, because only one actor exists per spawner.
            if (UnityEngine.Random.Range(0f, 1f) < Chance && ! _isPlaying)
            {
                SpawnAndStartAnimation();
            }
            yield return new WaitForSeconds(Interval);
        }
    }

    void SpawnAndStartAnimation()
    {
        // The actor is created once; OnFadeDone only deactivates it, so later spawns reactivate
        // the same object.
        if(_actor==null){
            _actor = Instantiate(Prefab) as GameObject;
        }else{
            _actor.SetActive(true);
        }
        _actor.transform.parent = transform;
        _actor.transform.localPosition = Vector3.zero;
        _actor.transform.localRotation = Quaternion.identity;

        Peep peep = _actor.GetComponent<Peep>();
        peep.Available = false;
            
        _controller = _actor.GetComponent<PeepInteractionController>();
        // Added on every spawn, and removed again by the tap handler or the timeout.
        PeepTouchListener.OnTapPeep += HandleOnTapPeep;

        NavigationAgent agent = _actor.GetComponent<NavigationAgent>();
        agent.Init(0f);

        _controller.EnqueueInteraction(new PIFadeIn(0.25f));
        _isPlaying = true;
        QueueAnimation();
        _checkAndEnd = EndAnimationAfterDuration();
        StartCoroutine(_checkAndEnd);
    }

    void HandleOnTapPeep(GameObject obj){
        if(CanTap && obj==_actor && _isPlaying){
            // Example: 3 XP after 20 minutes gives 0.15, below 0.2, so 1 XP is granted; 4 XP after
            // 20 minutes gives 0.2 and grants nothing.
            float rewardXpPerMin = xpCollected/((SVTime.CurrentUnix()-_startTime)/60f);

            if(rewardXpPerMin < xpPerMinLimit){
                int xpAmount = 1;
                InventoryHelper.AddItem("Xp", xpAmount, "AmbientAnimationTap", HudResourceUpdateActionType.Doober, string.Empty, _actor);
                xpCollected += xpAmount;
            }
            _controller.RunInteraction(new PIAnimate("tap"));
            _controller.EnqueueInteraction(new PIFadeOut(0.25f, false), OnFadeDone);
            _isPlaying = false;
            PeepTouchListener.OnTapPeep -= HandleOnTapPeep;
            // Stops the timeout so it does not fade the actor out a second time.
            StopCoroutine(_checkAndEnd);
        }
    }

    //so that the animation loops
    void QueueAnimation(bool canStop = true)
    {
        if(_isPlaying == false){
            return;
        }
        Vector3 moveToPosition;
        if (IsStationary)
        {
            _controller.EnqueueInteraction(new PIAnimate(StationaryAnimMapping));
        }
        else
        {
            moveToPosition = gameObject.transform.position;
            // The target is this object's position offset by up to ±WanderRange on x and z, with y
            // forced to 0; WanderRange.y applies to z.
            moveToPosition = new Vector3(moveToPosition.x + UnityEngine.Random.Range(-WanderRange.x, WanderRange.x), 0f, gameObject.transform.position.z + UnityEngine.Random.Range(-WanderRange.y, WanderRange.y));
            // 30% chance to pause, but never twice in a row, since the call after a stop passes
            // canStop false.
            bool doStop = UnityEngine.Random.Range(0f, 1f) < 0.3 && canStop;
            // The next leg is queued only when no stop follows; otherwise the stop's callback
            // queues it. The loop ends once _isPlaying is false.
            _controller.EnqueueInteraction(new PIWalkTo(gameObject.transform.position, moveToPosition), (interaction,go) =>
            {
                if(doStop == false){
                    QueueAnimation();
                }
            });

            if (doStop)
            {
                _controller.EnqueueInteraction(new PIAnimate("stop"), (interaction, go) =>
                {
                    QueueAnimation(false);
                });
            }
        }
    }

    IEnumerator _checkAndEnd;
    IEnumerator EndAnimationAfterDuration()
    {
        yield return new WaitForSeconds(Duration);
        _isPlaying = false;
        PeepTouchListener.OnTapPeep -= HandleOnTapPeep;
        _controller.RunInteraction(new PIFadeOut(0.25f, false), OnFadeDone, true);
    }

    void OnFadeDone(Interaction interact, GameObject obj)
    {
        if(_actor!=null){
            // Deactivated rather than destroyed so the next spawn can reuse it.
            _actor.gameObject.SetActive(false);
        }        
    }
}
