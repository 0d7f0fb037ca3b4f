/*
 * Loops a pulse. The object starts at startScale times its original scale and is lerped each frame
 * toward endScale times that scale, then snaps back once its x scale nears the end.
 */
using UnityEngine;

public class OceanWaveAnimator : MonoBehaviour {
	Vector3 endScaleV;
	Vector3 startScaleV;

	public float startScale = 1;
	public float endScale = 0.5f;

	public float speed = 1f;
	float range = 0.05f;

	void Start () {
		startScaleV = transform.localScale * startScale;
		endScaleV = transform.localScale * endScale;
		transform.localScale = startScaleV;
	}
	
	private void LateUpdate ()
	{
		Vector3 myScale = transform.localScale;
		if( myScale.x > endScaleV.x ) ScaleIt();
		// Lerp only approaches the end value, so the range margin is what restarts the loop. With
		// an end x of 0.5, the reset happens below 0.55. Only x is checked.
		if( transform.localScale.x < endScaleV.x + range ) transform.localScale = startScaleV;
	}

	void ScaleIt() {
		transform.localScale = Vector3.Lerp( transform.localScale, endScaleV, speed*Time.deltaTime );
	}
}
