/*
 * Shows a floating set of three UI sprites over a building while the base animation controller
 * plays a state clip, and hides them when the game leaves play state or a modal dialog opens. The
 * sprite holder is created in SetupAnimationTarget under the UI root rather than under the
 * building. It follows the building through SVUIFollowTarget and is destroyed in OnDestroy.
 * PrePlay fills the sprites from the clip's names and then enables the holder component. Static
 * game state and dialog handlers added in Awake are removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingStatesVisualization : AnimationStateControllerBase
{
	/// <summary>
	/// Copied into the base-typed list on first access to AnimationStateClips, so later edits to
	/// this list are not seen by the base class.
	/// </summary>
	public List<BuildingVisualizationStateClip> animationStateClips;
	
	private const int ANIMATION_STATE_MAP_CACHE_KEY_SUFFIX = 2;
	
	private List<AnimationStateClip> _animationStateClipsForBaseClass;
    private BuildingVisualizationPrefabHolder _animatingSpritesHolder = null;
	
    protected override List<AnimationStateClip> AnimationStateClips
    {
        get
        {
            if(_animationStateClipsForBaseClass == null)
            {
                _animationStateClipsForBaseClass = new List<AnimationStateClip>();
                foreach (BuildingVisualizationStateClip clip in this.animationStateClips) 
                {
                    _animationStateClipsForBaseClass.Add(clip);
                }
			}
            return _animationStateClipsForBaseClass;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // These static events keep this object reachable until OnDestroy removes the same
        // handlers.
        SVGameState.StateEntered += OnStateEntered;
        SVGameState.StateExited += OnStateExited;
        SVDialog.DialogOpening += HandleDialogOpening;
        SVDialog.DialogClosing += HandleDialogClosing;
    }

    protected override void Start()
    {
        base.Start();

        HideAnimationHolder();
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        // The holder lives under the UI root, so destroying the building does not take it along;
        // it has to be destroyed here.
        if (_animatingSpritesHolder != null)
        {
            UnityEngine.Object.Destroy(_animatingSpritesHolder.gameObject);
            _animatingSpritesHolder = null;
        }

        SVGameState.StateEntered -= OnStateEntered;
        SVGameState.StateExited -= OnStateExited;
        SVDialog.DialogOpening -= HandleDialogOpening;
        SVDialog.DialogClosing -= HandleDialogClosing;
    }

    private void HandleDialogOpening(SVDialog dialog)
    {
        // Calls the base Abort directly, not this class's override, so this path does not itself
        // hide the holder.
        if (dialog.isModal)
        {
            base.Abort();
        }
    }
    
    /// <summary>
    /// Non-modal dialogs neither stop nor resume the animation.
    /// </summary>
    private void HandleDialogClosing(SVDialog dialog, bool cancelled)
    {
        if (dialog.isModal)
        {
            UpdateAnimationState();
        }
    }

    private bool CanShow
    {
        get
        {
            // False when no state manager exists, and in every state other than PlayState.
            if(SVGameStateManager.Instance != null && SVGameStateManager.Instance.CurrentState() == PlayState.Instance)
            {
                return true;
            }
            return false;
        }
    }

    private void HideAnimationHolder()
    {
        if (_animatingSpritesHolder != null)
        {
            _animatingSpritesHolder.gameObject.SetActive(false);
        }
    }

    private void UnhideAnimationHolder()
    {
        UnhideAnimationHolder(true);
    }
    
    /// <summary>
    /// Activates the holder only when all of these hold: the game is in play state, the base class
    /// reports a clip playing, and this building is active in the hierarchy. Otherwise the holder
    /// is left as it is, not hidden.
    /// </summary>
    private void UnhideAnimationHolder(bool playPrevClip)
    {
        if (CanShow && _animatingSpritesHolder != null && this.gameObject.activeInHierarchy)
        {
            if (_isPlaying)
            {
                _animatingSpritesHolder.gameObject.SetActive(true);
            }
        }
    }
    
    private void OnStateEntered(object sender, SVGameState.GameStateEventArgs e)
    {
        // Other game states are ignored.
        if(sender is PlayState)
        {
            UnhideAnimationHolder();
        }
    }

    private void OnStateExited(object sender, SVGameState.GameStateEventArgs e)
    {
        if(sender is PlayState)
        {
            HideAnimationHolder();
        }
    }
    
    protected override void Abort()
    {
        base.Abort();
        HideAnimationHolder();
    }
    
    protected override void Resume()
    {
        base.Resume();
        UnhideAnimationHolder();
    }
	
	/// <summary>
	/// The suffix is appended by string concatenation, so a ProtoInstanceName of "House" gives
	/// "House2". Returns null when no data is attached.
	/// </summary>
	protected override string GetAnimationStateMapCacheKey() 
	{   
	    if(_svData != null) 
		{
			return _svData.ProtoInstanceName + ANIMATION_STATE_MAP_CACHE_KEY_SUFFIX;
	    }
	    return null;
	}
	
	/// <summary>
	/// The holder's Animation becomes the base class's animation target, not anything on the
	/// building itself.
	/// </summary>
	protected override void SetupAnimationTarget() 
	{
		BuildingVisualizationPrefabHolder prefab = UIPrefabHelper.BuildingVisualizationAnimationPrefab;
		GameObject parent = SVUIManager.Instance.Root.gameObject;
		GameObject holderObject = NGUITools.AddChild(parent, prefab.gameObject);
		_animatingSpritesHolder = holderObject.GetComponent<BuildingVisualizationPrefabHolder>();
		_animTarget = _animatingSpritesHolder.AnimationComponent;
		
		SVUIFollowTarget followTarget = _animatingSpritesHolder.gameObject.GetComponent<SVUIFollowTarget>();
		followTarget.Target = this.gameObject.transform;
		_animatingSpritesHolder.enabled = false; //offset is estimated incorrectly the first time. Componnet will be enabled in PrePlay which is called after the offset is estimated.
	}
	
	protected override void PrePlay(AnimationStateClip animationStateClip) 
	{
		UnhideAnimationHolder(false);
		BuildingVisualizationStateClip buildingVizStateClip = animationStateClip as BuildingVisualizationStateClip;
		SetSprite(_animatingSpritesHolder.sprite1, buildingVizStateClip.spriteName1);
		SetSprite(_animatingSpritesHolder.sprite2, buildingVizStateClip.spriteName2);
		SetSprite(_animatingSpritesHolder.sprite3, buildingVizStateClip.spriteName3);
		_animatingSpritesHolder.enabled = true;
	}
	
	/// <summary>
	/// A sprite whose name maps to no atlas is disabled. A found atlas does not re-enable the
	/// sprite unless the debug picks flag is on, so a sprite disabled by an earlier clip stays
	/// hidden.
	/// </summary>
	private void SetSprite(UISprite sprite, string spriteName)
	{
		UIAtlas atlas = SVUIManager.Instance.GetAtlasForSpriteName(spriteName);
		if(null != atlas)
		{
			if(SVGuitarPickManager.Instance.DebugPicksEnabled)
				sprite.enabled = true;
			sprite.atlas = atlas;
			sprite.spriteName = spriteName;
		}
		else
		{
			sprite.enabled = false;
		}
    }

    protected override void DisableMeshMerge()
    {
        //If MergeMesh is disabled, the buiding model gets improperly revealed halfway
        //Ideally, the building visualization manager GameObject should be outside of the building model hierarchy. But this may require risky changes to the prefabs
    }

    /// <summary>
    /// Left empty, like DisableMeshMerge, so the base class's mesh merge handling does not run for
    /// this component.
    /// </summary>
    protected override void ReenableMeshMergeAfterDelay(float delay)
    {

    }

    /// <summary>
    /// Also left empty, so the base refresh does not run.
    /// </summary>
    public override void RefreshMeshMergeObjects()
    {

    }
}
