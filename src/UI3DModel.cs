/*
 * Builds 3D models for display in the UI and fits them into pixel-sized slots.
 * GenerateModelForPrefabWithParent loads a prefab and wraps its ModelReference model in an object
 * that carries this component, with its measured size. It can also give the model clip-fade
 * materials. The Scale3DModelToFit overloads use that size and the model's rotation to pick a
 * uniform scale, and then offset the model to the container's pivot. Cloned materials are kept in
 * a list and destroyed with the component. SetClipping and ResetClipping write NGUI-style clip
 * values into those materials.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Core.Util;

public class UI3DModel : MonoBehaviour
{
	/// <summary>
	/// Owns every material cloned by this component, so OnDestroy can free them. Renderers
	/// themselves never release them.
	/// </summary>
	private List<Material> materialsToCleanUp = new List<Material>();

	public Vector3 size;
	
	public enum FitType
	{
		WIDTH_AND_HEIGHT,
		WIDTH_ONLY,
		HEIGHT_ONLY
	}
	
	protected virtual void OnDestroy()
    {
		foreach (Material m in materialsToCleanUp)
		{
			if (m != null)
				Destroy(m);
		}
	}
	
	/// <summary>
	/// Re-clones every renderer's shared material with its own shader and flipped lighting. It does
	/// nothing without a current RalraVioCamera. Each call makes fresh clones; all of them stay in the
	/// cleanup list.
	/// </summary>
	public void UpdateNonClipMaterials()
	{		
		List<Renderer> ourRenderers = new List<Renderer>();
		SVGameObjectUtil.GetComponentsInChildren<Renderer>(gameObject.transform, ref ourRenderers);
		
		if (RalraVioCamera.Current != null)
		{
			foreach (Renderer r in ourRenderers)
			{						
				Material clone = RalraVioCamera.Current.CloneMaterialAndFlipLightingDirection(r.sharedMaterial, r.sharedMaterial.shader);
				materialsToCleanUp.Add(clone);
				r.sharedMaterial = clone;
			}
		}
	}
	
	/// <summary>
	/// Gives each child renderer its own clone and sets the fade colour on it. The clones come back
	/// in renderer order, so the caller can later pass them to SetClipping.
	/// </summary>
	public List<Material> UseClipFadeMaterial(Vector4 fadeColor)
	{
		List<Renderer> ourRenderers = new List<Renderer>();
		SVGameObjectUtil.GetComponentsInChildren<Renderer>(gameObject.transform, ref ourRenderers);
		
		Shader clipFadeShader = UIPrefabHelper.ClipBuildingsInUIShader;
		
		List<Material> returnMaterials = new List<Material>();
		
		Material clone = null;
		foreach (Renderer r in ourRenderers)
		{			
			// Without a current RalraVioCamera, the clone is a plain copy that keeps the original
			// shader and gets no clipping reset.
			if (RalraVioCamera.Current == null) {
				clone = new Material(r.sharedMaterial);
			}
			else {
				clone = RalraVioCamera.Current.CloneMaterialAndFlipLightingDirection(r.sharedMaterial, clipFadeShader);
				ResetClipping(clone);
			}
			// Every clone is recorded, even with repeat calls, so all of them are destroyed in
			// OnDestroy.
			materialsToCleanUp.Add(clone);
			r.material = clone;
			
			if (null != clone) {
				clone.SetVector(_clipFadeColor, fadeColor);
			}
			
			returnMaterials.Add(clone);
		}
		return returnMaterials;
	}
	
	/// <summary>
	/// Euler angles added to each generated model's local rotation. The fit code projects the
	/// model's size through the resulting rotation.
	/// </summary>
	public static readonly Vector3 DEFAULT_ROTATION = new Vector3(10f, -120f, 20f);
	
	/// Clamp the given MODEL so that it fits within the given size limits.
	public static void ClampUIRotated3DModelSize( GameObject model, Vector3 rotation, float clamp )
	{
		Scale3DModelToFit(model, clamp, clamp, FitType.WIDTH_AND_HEIGHT);
	}
	
	/// <summary>
	/// Needs a UI3DModel on the object. A raw "_modelOnly" instance has none, so the next overload
	/// logs an error and leaves the scale unchanged.
	/// </summary>
	public static void Scale3DModelToFit(GameObject modelIcon, float maxPixelWidth, float maxPixelHeight, FitType fitType)
	{
		if (modelIcon == null)
		{
			Debug.LogError("UI3DModel.ClampUIRotated3DModelSize null model GameObject");
			return;
		}
		
		UI3DModel data = modelIcon.GetComponent<UI3DModel>();
		Scale3DModelToFit(data, maxPixelWidth, maxPixelHeight, fitType);
	}
		
	private const float MIN_ICON_TILE = 1f;
	
	public static void Scale3DModelToFit(UI3DModel data, float maxPixelWidth, float maxPixelHeight, UI3DModel.FitType fitType)
	{
		Scale3DModelToFit(data, maxPixelWidth, maxPixelHeight, fitType, null);
	}
	
	/// <summary>
	/// A null container places the model at the centre pivot. Unknown fit types fall back to
	/// fitting both width and height.
	/// </summary>
	public static void Scale3DModelToFit(UI3DModel data, float maxPixelWidth, float maxPixelHeight, UI3DModel.FitType fitType, UIWidget container)
	{
		if (data != null)
		{
			switch (fitType)
			{
			case FitType.HEIGHT_ONLY:
				Scale3DModelToFitHeight(data, maxPixelHeight, container);
				break;
			case FitType.WIDTH_ONLY:
				Scale3DModelToFitWidth(data, maxPixelWidth, maxPixelHeight, container);
				break;
			case FitType.WIDTH_AND_HEIGHT:
				Scale3DModelToFitBoth(data, maxPixelWidth, maxPixelHeight, container);
				break;
			default:
				Scale3DModelToFitBoth(data, maxPixelWidth, maxPixelHeight, container);
				break;
			}
		}
		else
		{
			Debug.LogError("Attempted to resize a non UI3DModel GameObject");
		}
	}
	
	/// <summary>
	/// Takes the smaller of the two scales, so the model fits both limits. With a 4 by 1 projected
	/// size in a 100 by 50 slot, the scales are 25 and 50, so the scale is 25.
	/// </summary>
	private static void Scale3DModelToFitBoth(UI3DModel data, float maxPixelWidth, float maxPixelHeight, UIWidget container)
	{	
		Vector3 clampedBounds = ClampBoundsToMin(data.size);
		
		float asadWidth = CalculatePixelWidth(clampedBounds, data.transform.rotation);
		float asadHeight = CalculatePixelHeight(clampedBounds, data.transform.rotation);
		
		float wantedScaleToWidth = maxPixelWidth/asadWidth;
		float wantedScaleToHeight = maxPixelHeight/asadHeight;
		
		float scale = Mathf.Min(wantedScaleToWidth, wantedScaleToHeight);
		
		data.transform.localScale = Vector3.one * scale;
		
		ClampModelToPivot(data, clampedBounds, maxPixelHeight, scale, (container == null) ? UIWidget.Pivot.Center : container.pivot);
	}
	
	private static void Scale3DModelToFitWidth(UI3DModel data, float maxPixelWidth, float maxPixelHeight, UIWidget container)
	{	
		// Uses the width alone, so a tall model can end up taller than maxPixelHeight.
		Vector3 clampedBounds = ClampBoundsToMin(data.size);
		
		float asadWidth = CalculatePixelWidth(clampedBounds, data.transform.rotation);
		
		float wantedScaleToWidth = maxPixelWidth / asadWidth;
		
		data.transform.localScale = Vector3.one * wantedScaleToWidth;
		
		ClampModelToPivot(data, clampedBounds, maxPixelHeight, wantedScaleToWidth, (container == null) ? UIWidget.Pivot.Center : container.pivot);
	}
	
	private static void Scale3DModelToFitHeight(UI3DModel data, float maxPixelHeight, UIWidget container)
	{
		// Uses the raw size, not ClampBoundsToMin as the width-based fits do.
		float asadHeight = CalculatePixelHeight(data.size, data.transform.rotation);
		float wantedHeightScale = maxPixelHeight / asadHeight;
		
		data.transform.localScale = Vector3.one * wantedHeightScale;
		
		ClampModelToPivot(data, data.size, maxPixelHeight, wantedHeightScale, (container == null) ? UIWidget.Pivot.Center : container.pivot);
	}
	
	/// <summary>
	/// Bounds are read while the model's rotation still applies. The rotation is then cleared so
	/// the origin and offset convert through an unrotated transform, and it is put back at the end.
	/// </summary>
	private static void ClampModelToPivot(UI3DModel data, Vector3 dataBounds, float maxPixelHeight, float modelToPixelScale, UIWidget.Pivot pivot)
	{
		// Note: the model may not be positioned at the origin,
		// so we have to adjust for that.
		Bounds clampedMeshBounds = GetBounds(data.gameObject);
		Vector2 pivotOffset = NGUIMath.GetPivotOffset(pivot);
		Transform t = data.gameObject.transform;
		Quaternion oldRot = t.localRotation;
		
		t.localRotation = Quaternion.identity;
		
		Vector3 result = data.gameObject.transform.TransformPoint(Vector3.zero);
		
		result.x -= clampedMeshBounds.center.x;
		// The factor (1 - 2 * pivot offset) is 0 for a centred pivot, which leaves the bounds
		// centre on the origin. For a left or bottom edge (offset 0) it is +1, which shifts the
		// model by one extent. For a right or top edge (offset 1) it is -1.
		result.x += clampedMeshBounds.extents.x * (pivotOffset.x * -2f + 1f);
		
		result.y -= clampedMeshBounds.center.y;
		result.y += clampedMeshBounds.extents.y * (pivotOffset.y * -2f + 1f);
		
		// Converts the world offset into local units and multiplies by the fit scale, giving the
		// local position that places the model on the pivot.
		Vector3 trans = data.gameObject.transform.InverseTransformVector(result) * modelToPixelScale;
		
		trans.z = 0; // We ALWAYS want to display the sprite at z=0 or no colliders will work.
		
		data.transform.localPosition = trans;
		t.localRotation = oldRot;
	}
	
	/// <summary>
	/// Raises only x and z to one tile's size (MIN_ICON_TILE tiles). Height is kept, so flat
	/// footprints don't make near-zero widths and huge scales.
	/// </summary>
	private static Vector3 ClampBoundsToMin(Vector3 origBounds)
	{
		Vector3 result = origBounds;
		
		float minTileSize = MIN_ICON_TILE * SVObstructionManager.tileSize;
		
		if (result.x < minTileSize)
			result.x = minTileSize;
		
		if (result.z < minTileSize)
			result.z = minTileSize;
		
		return result;
	}
	
	private static float CalculatePixelWidth(Vector3 bounds, Quaternion rotation)
	{
		// v1 works out to (x, 0, z). The width is the length of its rotated copy along the screen
		// x axis. With no rotation and a size of (4, 2, 6), the width is 4.
		Vector3 v1 = (.5f * bounds) - (.5f * new Vector3(-bounds.x, bounds.y, -bounds.z));
		Vector3 v2 = rotation * v1;
		float u2 = Vector3.Project(v2, Vector3.right).magnitude;
		return u2;
	}
	
	private static float CalculatePixelHeight(Vector3 bounds, Quaternion rotation)
	{
		// v1 works out to (x, y, 0). With no rotation and a size of (4, 2, 6), the height is 2.
		Vector3 v1 = (.5f * bounds) - (.5f * new Vector3(-bounds.x, -bounds.y, bounds.z));
		Vector3 v2 = rotation * v1;
		
		float u2 = Vector3.Project(v2, Vector3.up).magnitude;
		
		return u2;
	}
	
	private static float CalculatePixelCenterToBottomHeight(Vector3 bounds, Quaternion rotation)
	{
		Vector3 v1 = (.5f * new Vector3(-bounds.x, -bounds.y, bounds.z)) - (.5f * new Vector3(-bounds.x, -bounds.y, bounds.z));
		Vector3 v2 = rotation * v1;
		
		float u2 = Vector3.Project(v2, Vector3.up).magnitude;
		
		return u2 * .5f;
	}
	
	public const string MODEL_ONLY_SUFFIX = "_modelOnly";

	/// <summary>
	/// Returns null for a null or empty name, or when the prefab fails to load. A prefab with a
	/// ModelReference gives a wrapper that carries a UI3DModel. Any other prefab falls back to its
	/// "_modelOnly" variant, placed as is. parent must be non-null on both paths that build a
	/// model.
	/// </summary>
	public static GameObject GenerateModelForPrefabWithParent(string prefabName, GameObject parent, bool useClipFadeMaterial = true)
	{
		GameObject model = null;
		if(prefabName != null && prefabName.Length > 0)
		{
			GameObject loadedPrefab = SVAssetManager.Load<GameObject>(prefabName);

			// Buildings
			ModelReference mi = null;
			if (loadedPrefab != null)
			{
				mi = loadedPrefab.GetComponent<ModelReference>();
			}
			else
			{
				return null;
			}

			if (mi != null)
			{
				// The top gameobject to return.
				model = new GameObject();
				model.transform.parent = parent.transform;
				model.transform.localPosition = Vector3.zero;
				model.transform.localEulerAngles += DEFAULT_ROTATION;
				
				if (mi.ModelPrefab == null)
				{
					Debug.LogError("missing ModelReference for "+mi.name);
				}
				else
				{
					model.name = mi.ModelPrefab.name;
				}

				// With BasedOnRenderers, animation is skipped while the model's renderers are off
				// screen.
				Animation animation = model.AddComponent<Animation>();
				animation.cullingType = AnimationCullingType.BasedOnRenderers;

				// The UI3DModel is stored here.
				// model2d is the gameobject that youll apply special materials to, define sizes for, etc.

				// Add some attributes to our model.
				UI3DModel data = model.AddComponent<UI3DModel>();

				// Create the 2D design (applies shaders and other things that define pretty 2D graphic to the prefab)...
				GameObject model2d = null;
				if (mi.ModelPrefab == null)
				{
					Debug.LogError("missing modelreference on "+mi.name);
				}
				else
				{
					// The size is measured right after the child is added, so it reflects the
					// wrapper's rotation and parent at that moment.
					model2d = NGUITools.AddChild(model, mi.ModelPrefab);
					data.size = GetSize(model2d);
				}
				
				// Update all the layers for this building's model
				SVGameObjectUtil.SetAllLayers(model.transform, LayerMask.NameToLayer("2D_UI"));
				
				// Layers are set before the clip-fade clones are made, so both apply to the whole
				// hierarchy.
				if (useClipFadeMaterial)
					data.UseClipFadeMaterial(Vector4.one);
				
				return model;
			}
			
			// Put the "_modelOnly" string on the end of the model name, as these are only
			// ever loaded through the above code, or they are treated as additions to models.
			if (!prefabName.Contains(MODEL_ONLY_SUFFIX))
			{
				prefabName = prefabName + MODEL_ONLY_SUFFIX;
			}

			// This is just the raw model. It ignores ModelReference, and doesnt require the expectation of having such
			// components.
			GameObject rawModel = SVAssetManager.Load<GameObject>(prefabName);
			// This path adds no UI3DModel, so these models can't go through the UI3DModel-based
			// fit methods.
			if (rawModel != null)
			{
				model = GameObject.Instantiate(rawModel) as GameObject;
				model.transform.parent = parent.transform;
				model.transform.localPosition = Vector3.zero;
				model.transform.localEulerAngles += DEFAULT_ROTATION;
			}
		}
		return model;
	}
	
	/// <summary>
	/// Takes each axis's largest single renderer size in world space, without combining bounds.
	/// Renderers of size (2, 1, 1) and (1, 3, 1) give (2, 3, 1). No renderers give zero.
	/// </summary>
	private static Vector3 GetSize(GameObject obj)
	{
		Renderer[] renderers = obj.transform.GetComponentsInChildren<Renderer>();
		
    	Vector3 vectorSize = new Vector3(0, 0, 0);

    	foreach (Renderer render in renderers) {
        	if (render == null) {
            	continue;
        	}
        	vectorSize.x = Mathf.Max(render.bounds.size.x, vectorSize.x);
        	vectorSize.y = Mathf.Max(render.bounds.size.y, vectorSize.y);
        	vectorSize.z = Mathf.Max(render.bounds.size.z, vectorSize.z);
    	}
		
		return vectorSize;
	}
	
	/// <summary>
	/// Unlike GetSize, this merges all renderer bounds into one box. It needs at least one non-null
	/// renderer, because result.Value throws otherwise.
	/// </summary>
	private static Bounds GetBounds(GameObject obj)
	{
		Renderer[] renderers = obj.transform.GetComponentsInChildren<Renderer>();

		Bounds? result = null;

    	foreach (Renderer render in renderers) {
        	if (render == null) {
            	continue;
        	}

			if (!result.HasValue)
			{
				result = new Bounds(render.bounds.center, render.bounds.size);
			}
			else
			{
				Bounds combined = result.Value;
				combined.Encapsulate(render.bounds);
				result = combined;
			}
    	}
		
		return result.Value;
	}
	
	// Helper method to create 3D model icons quickly.
	public static GameObject GenerateModelForPrefabWithParentAndSize(string prefabName, GameObject parent, float size, bool useClipFadeMaterial = true)
	{
		GameObject iconicModel = GenerateModelForPrefabWithParent(prefabName, parent, useClipFadeMaterial);
		if (iconicModel != null)
		{
			ClampUIRotated3DModelSize(iconicModel, DEFAULT_ROTATION, size);
		}
		return iconicModel;
	}
		
	/// <summary>
	/// Indexed by clipIndex, so SetClipping accepts indexes 0 to 3 only.
	/// </summary>
	private static int[] ClipRange = new int[] {
		Shader.PropertyToID("_ClipRange0"),
		Shader.PropertyToID("_ClipRange1"),
		Shader.PropertyToID("_ClipRange2"),
		Shader.PropertyToID("_ClipRange4"),
	};
	
	private static int[] ClipArgs = new int[] {
		Shader.PropertyToID("_ClipArgs0"),
		Shader.PropertyToID("_ClipArgs1"),
		Shader.PropertyToID("_ClipArgs2"),
		Shader.PropertyToID("_ClipArgs3"),		
	};
	
	private static int _clipFadeColor = Shader.PropertyToID("_ClipFadeColor");
	
	/// <summary>
	/// The panel's clip rect is scaled first. Softness turns into a sharpness of region size over
	/// twice the softness, so a width of 200 with softness 10 gives 10. Zero softness keeps 1000.
	/// The range vector holds the offset and the half screen size in UI pixels, both divided by the
	/// region size.
	/// </summary>
	public static void SetClipping(Material material, UIPanel panel, Vector2 clipOffset, float scale, int clipIndex = 0)
	{
		Vector4 baseClipRegion = panel.drawCallClipRange;
		baseClipRegion = baseClipRegion * scale;

		Vector2 cs = panel.clipSoftness;
		Vector4 vect2 = new Vector4(1000f, 1000f, 0f, 1f);
		if (cs.x > 0f)
		{
			vect2.x = baseClipRegion.z / (cs.x * 2f);
		}
		if (cs.y > 0f)
		{
			vect2.y = baseClipRegion.w / (cs.y * 2f);
		}
		if (material != null)
		{	
			float pixelAdjust = UIRoot.GetPixelSizeAdjustment(panel.gameObject);
			float clipHeight = pixelAdjust * Screen.height;
			float clipWidth = pixelAdjust * Screen.width;

			Vector4 v1 = new Vector4(-clipOffset.x/baseClipRegion.z,
									 -clipOffset.y/baseClipRegion.w,
									  clipWidth *.5f/baseClipRegion.z,
									  clipHeight*.5f/baseClipRegion.w);

			material.SetVector(ClipRange[clipIndex], v1);
			material.SetVector(ClipArgs[clipIndex], vect2);
		}
	}
	
	/// <summary>
	/// Writes slot 0 back to a unit range and the same no-softness arguments that SetClipping uses,
	/// so the material is no longer clipped to a panel.
	/// </summary>
	public static void ResetClipping(Material material)
	{
		if (material != null)
		{
			material.SetVector(ClipRange[0], new Vector4(0f, 0f, 1f, 1f));
			material.SetVector(ClipArgs[0], new Vector4(1000f, 1000f, 0f, 1f));
		}
	}
}
