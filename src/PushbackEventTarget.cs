/*
 * LockOut and Release flip IsLockedOut, add or remove a material effect and a child smoke object,
 * refresh any PickDisplay and raise the static LockStatusChanged event. While the building is
 * locked, touches are consumed and taps run the stored callback. A separate exhaustion counter
 * feeds GetExhaustionWeight and is saved to and restored from the user blob under one key.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Core.UnityUtil;

//Behavior class that will be attached to all buildings so they are pushback events targets. Contains lockout logic
public class PushbackEventTarget : SVTouchBehavior, IUserBlobCallbacks2
{
    /// <summary>
    /// Set by LockOut and run only on taps while locked; Release does not clear it.
    /// </summary>
    private System.Action _touchCallback;
    public bool IsLockedOut {get; private set;}
    /// <summary>
    /// Guards ApplyEffect, so a repeated LockOut or OnEnable does not spawn a second smoke object.
    /// </summary>
    private bool _appliedEffect = false;
    private GameObject _smokeVFXGO;
    
    private string EXHAUSTION_KEY = "ex";
    /// <summary>
    /// Starts at 1; ResetExhaustion and a missing blob key both return it to 1.
    /// </summary>
    private int _exhaustion = 1;
    
    public void Awake()
    {
        SVGameManager.Instance.RegisterComponentForUserBlob(this);
    }
    
    public void IncrementExhaustion()
    {
        _exhaustion++;
    }
    
    public void ResetExhaustion()
    {
        _exhaustion = 1;  
    }
    
    public float GetExhaustionWeight()
    {
        // If _exhaustion is 3 and the intensity were 0.1, the weight is 1 + 3 × 0.1 = 1.3. With a
        // positive intensity, even a fresh counter of 1 gives more than 1.
        return 1.0f + ((float)_exhaustion * CityProjectsManager.EXHAUSTION_INTENSITY);
    }
    
    private void OnDisable()
    {
        if (IsLockedOut)
        {
            RemoveEffect();
        }
    }
    
    private void OnEnable()
    {
        if (IsLockedOut)
        {
            ApplyEffect();
        }
    }
    
    private void ApplyEffect()
    {
        if (!_appliedEffect)
        {
            _appliedEffect = true;
            RuntimeMaterialLibrary.ApplyEffectToObject(gameObject, RuntimeMaterialLibrary.MaterialEffect.PUSHBACK);
            GameObject smoke = SVAssetManager.Load<GameObject>("Prefabs/FX/vfx_whiteSmokeBig");
            // If the prefab is missing, the smoke is skipped, but the material effect and the flag
            // stay set.
            if (smoke != null)
            {
                _smokeVFXGO = GameObject.Instantiate(smoke) as GameObject;
                _smokeVFXGO.transform.parent = transform;
                _smokeVFXGO.transform.localPosition = new Vector3(0f, 0f, 0f);       
            } 
        }   
    }
    
    private void RemoveEffect()
    {
        _appliedEffect = false;
        RuntimeMaterialLibrary.ApplyEffectToObject(gameObject, RuntimeMaterialLibrary.MaterialEffect.NONE);
        if (_smokeVFXGO != null)
        {
            Destroy(_smokeVFXGO);
        }
    }
    
    //method to call when this building becomes a part of a pushback event
    public void LockOut(System.Action touchCallback)
    {
        IsLockedOut = true;
        ResetExhaustion();
        _touchCallback = touchCallback;
        ApplyEffect();
        PickDisplay pickDisplay = GetComponent<PickDisplay>();
        if (pickDisplay != null)
        {
            pickDisplay.UpdatePickShown(false);
        }

        if (LockStatusChanged != null)
        {
            LockStatusChanged(gameObject);
        }
    }
    //method to call when this building no longer locked out
    public void Release()
    {
        IsLockedOut = false;
        RemoveEffect();
        PickDisplay pickDisplay = GetComponent<PickDisplay>();
        if (pickDisplay != null)
        {
            pickDisplay.UpdatePickShown(false);
        }

        if (LockStatusChanged != null)
        {
            LockStatusChanged(gameObject);
        }
    }
    
    public override bool OnTouch(SVGestureEvent gesture)
    {
        if (!IsLockedOut)
        {
            return false;
        }
        // While locked, every gesture is consumed, but only a tap runs the callback.
        if (gesture is SVTapEvent && _touchCallback != null)
        {
            _touchCallback();
        }
        return true;
    }

    public delegate void PushBackBuildingAction(GameObject buildingObject);
    public static event PushBackBuildingAction LockStatusChanged;
    
    public BlobSaveDictionary GetBlobDataToSave()
    {
        BlobSaveDictionary data = new BlobSaveDictionary();
        data.Add(EXHAUSTION_KEY, _exhaustion);
        
        return data;
    }

    public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
    {
        _exhaustion = membersAndValues.GetOrDefault<int>(EXHAUSTION_KEY, 1);
    }
}
