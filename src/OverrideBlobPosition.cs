/*
 * Overwrites this object's local position and rotation in Start with inspector values, the
 * rotation given as Euler angles in degrees.
 */
using UnityEngine;

public class OverrideBlobPosition : MonoBehaviour {
	[SerializeField]
	protected Vector3 _overrideLocalPosition = Vector3.zero;
	
	[SerializeField]
	protected Vector3 _overrideLocalRotation = Vector3.zero;
	
	public Vector3 OverrideRotation {
		get { return _overrideLocalRotation; }
	}
	
	void Start () {
		transform.localPosition = _overrideLocalPosition;
		transform.localRotation = Quaternion.Euler(_overrideLocalRotation);
	}
}
