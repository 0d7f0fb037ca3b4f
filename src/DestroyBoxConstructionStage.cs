/*
 * Destroys the box instance held by the referenced BoxDropConstructionStage, either at once or
 * after fading its renderers out over _fadeDuration seconds. The stage calls Finish right away in
 * both cases, so later stages can start while the fade runs. Skipping or destroying this stage
 * also destroys the box.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Construction stage for destroying a box, which we borrow from BoxDropConstructionStage</summary>
public class DestroyBoxConstructionStage : ConstructionStage
{
	[SerializeField] protected BoxDropConstructionStage _boxDropStage;
	[Tooltip("If less than or equal to 0, no fade will occur")]
	[SerializeField] private float _fadeDuration;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		if ( _fadeDuration > 0f )
		{
			StartCoroutine( DestroyBoxDelayed() );
		}
		else
		{
			DestroyBoxInstance();
		}

		Finish();
	}

	private System.Collections.IEnumerator DestroyBoxDelayed()
	{
		// swap out renderer's materials
		Renderer[] renderers = _boxDropStage.BoxInstance.GetComponentsInChildren<Renderer>();
		for ( int i = 0; i < renderers.Length; i++ )
		{
			// never swap out particle system's renderer's materials.
			if ( renderers[i] is ParticleSystemRenderer )
			{
				continue;
			}
			// Fade material
			Material baseMaterial = RuntimeMaterialLibrary.GetEffectMaterial( renderers[i].sharedMaterial, RuntimeMaterialLibrary.MaterialEffect.FADE );
			// Each renderer gets its own copy of the fade material, so changing _Fade on one
			// leaves the library material and the other renderers alone.
			renderers[i].sharedMaterial = new Material( baseMaterial );
			this.TweenFadeOnMaterial( renderers[i].sharedMaterial );
		}

		yield return new WaitForSeconds( _fadeDuration );

		DestroyBoxInstance();
	}

	private void TweenFadeOnMaterial( UnityEngine.Material fadeMaterial ) 
	{
		float alpha = 1.0f;
		fadeMaterial.SetFloat("_Fade", alpha);
		// Tweens _Fade linearly toward 0 over _fadeDuration. The first delegate supplies the start
		// value of 1, and the second writes each eased value back to the material.
		ZTween.Custom( gameObject, 0.0f, _fadeDuration,
					   delegate(GameObject go, object to) {
							return alpha;
					   },
					   delegate(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio) {
							alpha = ease((float)from, (float)to, ratio);
							fadeMaterial.SetFloat("_Fade", alpha);
						},
						ZTween.Ease.Linear
		);
	}

	private void OnDestroy()
	{
		DestroyBoxInstance();
	}

	protected override void OnSkip()
	{
		DestroyBoxInstance();
	}

	private void DestroyBoxInstance()
	{
		Destroy(_boxDropStage.BoxInstance);
	}
}
