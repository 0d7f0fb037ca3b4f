/*
 * Sets the shader globals g_XRayAlpha and g_XRayColor once at start and makes a disabled camera
 * render with a replacement shader. The camera is switched on only while the move-state machine is
 * in a StampablePlacementState, tracked through static events that are unsubscribed on destroy.
 */
using UnityEngine;

public class CameraRoadController : MonoBehaviour 
{
    [SerializeField]
    protected Shader _roadShader;
	
    [SerializeField]
    public Camera _roadCamera;
			
	[Range( 0.0f, 1.0f )]			
	[SerializeField]
	public float _roadAlpha = 0.75f;	
	
	[SerializeField]
	public Color _roadColorTint = Color.white;
	
	//============================================================================//
    public void Start() 
	{	
		// The globals are set only here, so changing the alpha or tint later in the Inspector does
		// not reach shaders.
		Shader.SetGlobalFloat( "g_XRayAlpha", _roadAlpha );
		Shader.SetGlobalColor( "g_XRayColor", _roadColorTint );
		
        // With an empty tag string, every object this camera renders uses the replacement shader.
        _roadCamera.SetReplacementShader(_roadShader, string.Empty);
        _roadCamera.enabled = false;
		
		MoveState.EnterMoveState += OnEnterMoveState;
		MoveState.ExitMoveState += OnExitMoveState;
    }
	
	public void OnDestroy()
	{
		MoveState.EnterMoveState -= OnEnterMoveState;
		MoveState.ExitMoveState -= OnExitMoveState;
	}
	
	//============================================================================//
	private void OnEnterMoveState(MoveState moveState)
	{
		if(moveState is StampablePlacementState)
		{
			_roadCamera.enabled = true;
		}
	}
	
	//============================================================================//
	private void OnExitMoveState(MoveState moveState)
	{
		if(moveState is StampablePlacementState)
		{
			_roadCamera.enabled = false;
		}
	}
	  
}
