/*
 * Rocks this object's first child back and forth around its local Y axis while the component is
 * enabled. StartRotation saves the child and its rotation and then enables updates. StopRotation
 * restores the saved rotation and disables updates. Awake leaves the component disabled until it
 * is started.
 */
using UnityEngine;

public class BuildingIconYoyoRotate : MonoBehaviour
{
	private float	_totalTimePassed 		= 0.0f;
	private Transform _rotateTransform = null;
	private Quaternion _startRotation;

	public void StartRotation()
	{
		// If there is no child, the method returns without enabling updates.
		if (transform.childCount == 0)
		{
			return;
		}
		_rotateTransform = transform.GetChild(0);
		_startRotation = _rotateTransform.localRotation;
		_totalTimePassed = 0.0f;
		enabled = true;
	}
	
	public void StopRotation()
	{
		if (_rotateTransform != null)
		{
			_rotateTransform.localRotation = _startRotation;
		}
		enabled = false;
	}

	void Awake()
	{
		enabled = false;
	}

	void Update() 
	{
		if (_rotateTransform == null)
		{
			Debug.LogError("Rotate Transform is null for " + gameObject.name);
			enabled = false;
			return;
		}
		_totalTimePassed += Time.deltaTime;
		
		// The step is 9 degrees per second scaled by a sine with a 4-second period. At 1 s,
		// phaseOffset is 0.25 and sin(π/2) is 1, so the full step applies. For 2–4 s the sign
		// turns negative and the child swings back.
		float angularVelocity = 9.0f * Time.deltaTime;
		float phaseOffset = (_totalTimePassed % 4.0f) / 4.0f;
		float phase = Mathf.Sin(phaseOffset * 2*Mathf.PI);
		float angularOffset = angularVelocity * phase;
		_rotateTransform.Rotate(0, angularOffset, 0);
	}

	void OnDestroy()
	{
		StopRotation();
	}

}
