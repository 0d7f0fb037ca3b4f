/*
 * Maintains a top-down shadow map and publishes the lighting and shadow values that shaders read
 * as globals. Start reads the shadow-enabled flag, seeds the bounds and render texture, and
 * publishes the lighting globals once through UpdateShaderParams. After that, each Update makes
 * the main camera the source camera. It then fits the ground area that camera sees, moves the
 * orthographic target cameras over that area, and publishes shadow direction, depth, colour and
 * bounds. Instances register with SVSingleCurrent, and only the one it reports as Current drives
 * the shadow pass. RalraVioCloudsController reads ShadowTexture and GetLuxmapST from that current
 * instance.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
[AddComponentMenu("Effects/VFX/RalraVioCamera")]
public class RalraVioCamera : MonoBehaviour {

	public const float MAINLAND_MOUNTAIN_HEIGHT = 200.0f;
	/// <summary>
	/// Used as the height of the ground plane that ComputeGroundPlaneBounds intersects with the
	/// view rays.
	/// </summary>
	public const float MAINLAND_PLAIN_HEIGHT = 120.0f;
	/// <summary>
	/// Written into the w component of the shadow vector on every Update.
	/// </summary>
	public const float ISLAND_HEIGHT = 80.0f;
	

	// ----- GLOBAL SHADER PROPERTIES ------
	private static Vector4 shadowVector = new Vector4(0.1f, 0.0f, 0.9f, 0.0f);
	/// <summary>
	/// The static shadowVector above is shared by every instance and by SetDefaultShaderParamters.
	/// Update replaces its xyz from shadowCasterLight when one is set, and sets its w to
	/// ISLAND_HEIGHT.
	/// </summary>
	private static string shadowVectorProperty = "g_ShadowVector";
	public const string dirLightProperty = "g_LightVector";
	private static string dirLight2Property = "g_Light2Vector";
	private static string luxmapProperty = "g_Luxmap1";
	private static string luxmapSTProperty = "g_Luxmap1_ST";
	private static string lightAmbientColorProperty = "g_LightColor";
	private static string lightDirColorProperty = "g_DirLightColor";
	private static string light2DirColorProperty = "g_DirLight2Color";
	private static string shadowColorProperty = "g_RalraVioShadowColor";
	private static string scaledShadowColorProperty = "g_RalraVioShadowColorInvScaled";
	private static string dirLightIntensityProperty = "g_DirLightIntensity";
	private static string ambLightIntensityProperty = "g_AmbientLightIntensity";
	private static string lightMaxProperty = "g_LightMax";
	private static string boundsProperty = "g_RalraVioBounds";
	//-------------------------------------

	public static RalraVioCamera Current
	{
		// Update skips the whole shadow pass unless this property returns this instance.
		get { return SVSingleCurrent<RalraVioCamera>.Current; }
	}
	
	public static System.Action CurrentRalraVioCameraChanged;
	
	private void OnEnable(){
		// Passes the delegate as it is at enable time, so handlers added after this call are not
		// part of the value passed.
		SVSingleCurrent<RalraVioCamera>.OnEnable(this, CurrentRalraVioCameraChanged);
	}
	
	private void OnDisable(){
		SVSingleCurrent<RalraVioCamera>.OnDisable(this);
	}
	
	private void OnDestroy(){
		SVSingleCurrent<RalraVioCamera>.OnDestroy(this);
	}

	/// <summary>
	/// Start and every Update overwrite index 0 with Camera.main, so the array needs at least one
	/// slot.
	/// </summary>
	public Camera[] sourceCameras;  // list of source cameras to render shadows for
	public Camera[] targetCameras;	// give multiple cams if over range of one cam for peppers ghost legacy, else only [0] is supported
	/// <summary>
	/// A cube of side 50 at the origin until UpdateGroundPlaneBounds copies shadowLimitCollider's
	/// bounds over it. The top of this box sets the target cameras' height, and its height sets
	/// their far clip.
	/// </summary>
	private Bounds groundPlaneLimit = new Bounds(Vector3.zero, 50.0f * Vector3.one);	// defines area in which shadows are rendered
	public BoxCollider shadowLimitCollider = null;

	/// <summary>
	/// Rebuilt each frame from rays through the source camera, then snapped to a 4-unit grid. Its
	/// xz min and size are published as g_RalraVioBounds.
	/// </summary>
	private Bounds groundPlaneBounds;	// derived from camera view intersecting terrain
	public Shader shadowShader = null;
	public Transform shadowCasterLight;

	/// <summary>
	/// When false, the depth vector's w drops to 0.0001, the inverse-scaled colour uses 0.9999, and
	/// blob shadows are switched off.
	/// </summary>
	public bool shadowsShown = true; // this overrides the configurable shadow scale.

	public Transform directionalLight;	// used for diffuse lighting calculations
	public Transform directionalLight2;	// used for specular lighting calculations

	public RalraVioCameraSettings cameraSettings;
	
	public float groundPlaneStart = -0.1f;	// ignore shadow geometry above this plane
	/// <summary>
	/// Replaced by one over the collider's height whenever shadowLimitCollider is set.
	/// </summary>
	public float groundPlaneScale = 1.0f;
	public float heightFade = 10.0f;		// fade shadows out based this far below the camera

	public bool updateInEditMode;

	/// <summary>
	/// Published as g_RalraVioDepth.w and as 1 - 1/shadowScale in the scaled shadow colour. For
	/// example, 2 gives 0.5 and 1 gives 0.
	/// </summary>
	public float shadowScale = 1.0f;

	public float matcapFactor = 1.0f;
	public float nonMatcapFactor = 1.0f;
	
	[SerializeField]
	protected float _DebugEdgeNormalLerp = 0.0f;
	[SerializeField]
	protected float _DebugNonEdgeNormalLerp = 1.0f;
	[SerializeField]
	protected float _SHIntensity = 1.0f;
	[SerializeField]
	protected float _SpecularBlend = 1.0f;
	[SerializeField]
	protected float _SpecularFaceLerp = 1.0f;
	[SerializeField]
	protected float _SpecularIntensity = 1.0f;
	[SerializeField]
	protected Vector3 _SH0 = new Vector3(0.5298444f,0.58396f,0.59111f);
	[SerializeField]
	protected Vector3 _SH1 = new Vector3(0.34722602f,0.32306558f,0.29188493f);
	[SerializeField]
	protected Vector3 _SH2 = new Vector3(0.38070846f,0.25082791f,-0.08097081f);
	[SerializeField]
	protected Vector3 _SH3 = new Vector3(-0.14834262f,-0.09635884f,0.03210772f);
	[SerializeField]
	protected Vector3 _SH4 = new Vector3(-0.05596721f,-0.03546404f,0.00613757f);
	[SerializeField]
	protected Vector3 _SH5 = new Vector3(0.14330630f,0.09156134f,-0.01564998f);
	[SerializeField]
	protected Vector3 _SH6 = new Vector3(0.02572004f,0.02541523f,0.02860882f);
	[SerializeField]
	protected Vector3 _SH7 = new Vector3(-0.04830862f,-0.03706571f,-0.01753991f);
	[SerializeField]
	protected Vector3 _SH8 = new Vector3(0.02327538f,0.03638712f,0.06755388f);

	/// <summary>
	/// Multiplies the shadow vector to stretch the bounds. With the default vector (0.1, 0, 0.9),
	/// the offset is (-0.4, 0, -3.6), so the box grows 0.4 toward -x and 3.6 toward -z.
	/// </summary>
	public float shadowCullingFactor = -4.0f;

	[SerializeField]
	protected int _minShaderLOD = 1000;

	internal bool androidShaders;
	
	[Range(0.0f,4.0f)]
	public float lightMax = 1.0f;
	
	/// <summary>
	/// Holds the blob-shadow state last seen, so the culling mask is only edited when that state
	/// changes.
	/// </summary>
	private bool usingBlobShadows = false;
	
	void Start()
	{
		SVSingleCurrent<RalraVioCamera>.OnStart(this);
		
		// The flag must be read before UpdateTargetCameras, which returns early while shadows are
		// disabled.
		UpdateShadowsEnabled();
		
		// Seeding with the limit makes the first camera fit cover the whole limit before any
		// source camera has been traced.
		groundPlaneBounds = groundPlaneLimit;
		UpdateTargetCameras();
		
		sourceCameras[0] = Camera.main;

		androidShaders = true;
		
		UpdateShadowTexture();
		UpdateShaderParams();
	}
	
	/// <summary>
	/// Called only from Start in this class. Later changes to the lights or cameraSettings are not
	/// republished until Start runs again.
	/// </summary>
	private void UpdateShaderParams()
	{
		if (androidShaders)
		{
			Shader.EnableKeyword("CV_ANDROID");
			Shader.DisableKeyword("CV_IOS");
		}
		else
		{
			Shader.EnableKeyword("CV_IOS");
			Shader.DisableKeyword("CV_ANDROID");
		}
		Shader.EnableKeyword("CV_TR_NORMAL_ON");
		Shader.DisableKeyword("CV_TR_NORMAL_OFF");
		
		// light direction
		if (directionalLight != null)
		{
			Vector3 dir = directionalLight.TransformDirection(Vector3.forward);
			// Negates the light's forward vector, so shaders receive the direction pointing back
			// toward the light.
			Shader.SetGlobalVector(dirLightProperty, -dir);
		}

		if (directionalLight2 != null)
		{
			Vector3 dir = directionalLight2.TransformDirection(Vector3.forward);
			Shader.SetGlobalVector(dirLight2Property, -dir);
		}

		// The clamp is written back into cameraSettings, so a negative intensity stays at zero
		// afterwards.
		if (cameraSettings.directionalLightIntensity < 0.0f)
		{
			cameraSettings.directionalLightIntensity = 0.0f;
		}
		// The colour is premultiplied by an intensity that is not clamped above 1. For example,
		// intensity 2 with grey 0.5 gives (1, 1, 1, 1), while g_DirLightIntensity is clamped to
		// 0..1.
		Vector4 lightDirVecColor = new Vector4(cameraSettings.directionalLightIntensity * cameraSettings.directionalLightColor.r, 
												cameraSettings.directionalLightIntensity * cameraSettings.directionalLightColor.g, 
												cameraSettings.directionalLightIntensity * cameraSettings.directionalLightColor.b, 
												1.0f);
		Shader.SetGlobalVector(lightDirColorProperty, lightDirVecColor);
		
		// Clamp negative directional light intensity of Light2
		if (cameraSettings.directionalLight2Intensity < 0.0f)
		{
			cameraSettings.directionalLight2Intensity = 0.0f;
		}
		
		Vector4 lightDirVecColor2 = new Vector4(cameraSettings.directionalLight2Intensity * cameraSettings.directionalLight2Color.r, 
				cameraSettings.directionalLight2Intensity * cameraSettings.directionalLight2Color.g, 
				cameraSettings.directionalLight2Intensity * cameraSettings.directionalLight2Color.b, 
		        1.0f);
		Shader.SetGlobalVector(light2DirColorProperty, lightDirVecColor2);

		//global intensity parameters
		Shader.SetGlobalFloat(dirLightIntensityProperty, Mathf.Clamp(cameraSettings.directionalLightIntensity, 0, 1));		
		Shader.SetGlobalFloat(ambLightIntensityProperty, Mathf.Clamp(cameraSettings.ambientLightIntensity, 0, 1));		
		Shader.SetGlobalFloat(lightMaxProperty, lightMax);

		// ambient color
		
		// Clamp negative ambient light intensity
		if (cameraSettings.ambientLightIntensity < 0.0f)
		{
			cameraSettings.ambientLightIntensity = 0.0f;
		}
		
		Vector4 ambColorVec = new Vector4(cameraSettings.ambientLightIntensity * cameraSettings.ambientLightColor.r, 
		                                  cameraSettings.ambientLightIntensity * cameraSettings.ambientLightColor.g, 
		                                  cameraSettings.ambientLightIntensity * cameraSettings.ambientLightColor.b, 
		                                  1.0f);
		Shader.SetGlobalVector(lightAmbientColorProperty, ambColorVec);
		Shader.SetGlobalFloat("_SpecularStrength", cameraSettings.specularStrength);
		Shader.SetGlobalColor("_SpecularColor", cameraSettings.specularColor);
		Shader.SetGlobalFloat("_MatcapFactor", matcapFactor);
		Shader.SetGlobalFloat("_NonMatcapFactor", nonMatcapFactor);


		Shader.SetGlobalFloat("g_DebugEdgeNormalLerp", _DebugEdgeNormalLerp);
		Shader.SetGlobalFloat("g_DebugNonEdgeNormalLerp", _DebugNonEdgeNormalLerp);
		Shader.SetGlobalFloat("g_SHIntensity", _SHIntensity);
		Shader.SetGlobalFloat("g_SpecularBlend", _SpecularBlend);
		Shader.SetGlobalFloat("g_SpecularFaceLerp", _SpecularFaceLerp);
		Shader.SetGlobalFloat("g_SpecularIntensity", _SpecularIntensity);
	}
	
	public float RadiusLimit {
		// Gives 10 in first-person mode and 1000 top-down by default; it caps every ray distance
		// in ComputeGroundPlaneBounds.
		get { return firstPerson? radiusLimitFirstPerson : radiusLimitTopDown; }
	}
	
	public bool firstPerson = false;
	
	public bool FirstPerson {
		set { firstPerson = value; }
		get { return firstPerson; }
	}

	public float radiusLimitFirstPerson = 10f;
	public float radiusLimitTopDown = 1000f;
	
	private RenderTexture shadowTexture;
	
	public RenderTexture ShadowTexture {
		get { return shadowTexture; }
	}

	bool _shadowsEnabled = false;

	/// <summary>
	/// Runs from Start, and from Update whenever the texture is null, so while shadows are disabled
	/// it repeats every frame.
	/// </summary>
	private void UpdateShadowTexture() {
		UpdateShadowsEnabled();

		// targetCameras[0] is dereferenced only when it is present. With the texture cleared, the
		// camera has no render target.
		if (!_shadowsEnabled) {
			shadowTexture = null;
			if (targetCameras.Length > 0 && targetCameras[0] != null) {
				var cam = targetCameras[0].GetComponent<Camera>();
				cam.targetTexture = shadowTexture;
			}
			return;
		}
		
		if (shadowTexture == null) {
			// A square 1024 texture with no depth buffer, matching the target cameras' 1:1 aspect.
			shadowTexture = new RenderTexture(1024, 1024, 0, RenderTextureFormat.ARGB32);
			shadowTexture.name = "RalraVioShadowTexture";
		}
		else {
			Debug.LogError(" ------------------- shadowTexture " + _minShaderLOD);
		}

		// While shadows are enabled, targetCameras must hold at least one element here.
		if (targetCameras[0] != null) {
			// targetCameras[0] must carry a RalraVioShadowBlur. The blur reads from and writes to the
			// same shadow texture.
			var blur = targetCameras[0].GetComponent<RalraVioShadowBlur>();
			
			blur.Source = shadowTexture;
			blur.Destination = shadowTexture;
			var cam = targetCameras[0].GetComponent<Camera>();
			cam.targetTexture = shadowTexture;
		}
	}

	/// <summary>
	/// Only acts when BlobShadowManager's flag differs from the value last cached. When blob
	/// shadows are on, the blob layer is removed from the target camera's mask; when off, it is
	/// added back.
	/// </summary>
	private void UpdateCullingMask() {
		if (usingBlobShadows == BlobShadowManager.BlobShadowsEnabled) {
			return;
		}

		usingBlobShadows = BlobShadowManager.BlobShadowsEnabled;

		if (BlobShadowManager.Instance == null) {
			return;
		}
		var cam = targetCameras[0].GetComponent<Camera>();
		if (BlobShadowManager.BlobShadowsEnabled) {
			cam.cullingMask &= ~(int)BlobShadowManager.Instance.BlobShadowLayerMask;
		}
		else {
			cam.cullingMask |= (int)BlobShadowManager.Instance.BlobShadowLayerMask;
		}
	}

	private void UpdateGroundPlaneBounds() {
		if (!_shadowsEnabled) {
			return;
		}

		// Applied even in edit mode, before the play-mode check below.
		if (shadowLimitCollider != null) {
			groundPlaneLimit = shadowLimitCollider.bounds;
			// For example, a collider 20 units tall gives a scale of 0.05.
			groundPlaneScale = 1.0f / groundPlaneLimit.size.y;
		}

		Camera srcCam = null;
		if (Application.isPlaying) {
			// Takes the first non-null camera whose GameObject is active in the hierarchy. In edit
			// mode no camera is picked, so the bounds are not refitted.
			foreach(Camera cam in sourceCameras) {
				if (cam != null && cam.gameObject.activeInHierarchy) {
					srcCam = cam;
					break;
				}
			}
		}
	    if (srcCam != null) {
			// The order matters: fit the view, snap to the grid, then move the cameras onto the
			// snapped box.
			ComputeGroundPlaneBounds(srcCam);
			QuantizeGroundPlaneBounds();
			UpdateTargetCameras();
		}
	}

	void Update() {

		UpdateShadowsEnabled();

		// The source camera follows the camera tagged "MainCamera".
		if (sourceCameras[0] != Camera.main) {
			sourceCameras[0] = Camera.main;
		}
		
		// Source tracking and the enabled flag are refreshed on every instance; everything below
		// runs only on the current one.
		if (Current != this)
			return;

		if (shadowTexture == null) {
			UpdateShadowTexture();
		}

		// Blob shadows are on only when real shadows are both supported and shown.
		BlobShadowManager.SetShadowsEnabled(_shadowsEnabled && shadowsShown);
		UpdateCullingMask();
		
		if (targetCameras.Length == 0)
		{
			return;
		}
		// Keeps the target camera enabled only while shadows are, so the shadow pass stops when
		// the shader LOD drops.
		if (targetCameras[0] != null && targetCameras[0].enabled != _shadowsEnabled) {
			targetCameras[0].enabled = _shadowsEnabled;
		}

		UpdateGroundPlaneBounds();

		if (shadowCasterLight != null)
		{
			Vector3 dir = shadowCasterLight.TransformDirection(Vector3.forward);
			
			// amount needed to hit the ground plane
			float scale = Mathf.Clamp(-1.0f / dir.y, 1.0f, 1000.0f);
			// Scales the direction so its y becomes -1, making xz the horizontal travel per unit
			// of drop. For example, (0, -0.5, 0.866) gives scale 2 and xz (0, 1.732).
			// Near-horizontal light is capped at 1000, and upward light at 1. The y component
			// keeps the raw dir.y.
			shadowVector.x = scale * dir.x;
			shadowVector.y = dir.y;
			shadowVector.z = scale * dir.z;
		}
		
		shadowVector.w = ISLAND_HEIGHT;
		Shader.SetGlobalVector(shadowVectorProperty, shadowVector);
		
		// render shadow map
		Camera cam = targetCameras[0];
		
		if (!shadowShader)
		{
			Debug.LogError("RalraVio shadow shader not found!");
		}
		else if (cam != null)
		{
			// Objects are drawn with the shadowShader subshader whose RenderType tag matches their
			// own.
			cam.SetReplacementShader(shadowShader, "RenderType");
		}

		if (cam != null && cam.targetTexture != null)
		{
			// Exposes the rendered map as g_Luxmap1, together with the transform that maps world
			// xz into its UV space.
			cam.targetTexture.SetGlobalShaderProperty(luxmapProperty);
			Vector4 luxmapST = GetLuxmapST();
			Shader.SetGlobalVector(luxmapSTProperty, luxmapST);
		}
		
		// Packs the ground plane start, its scale, the fade distance, and either the shadow scale
		// or a near-zero value when shadows are hidden.
		Vector4 depth = new Vector4(groundPlaneStart, 
									groundPlaneScale, 
									heightFade, 
									shadowsShown ? shadowScale : 0.0001f);
		Shader.SetGlobalVector("g_RalraVioDepth", depth);
		Shader.SetGlobalColor(shadowColorProperty, cameraSettings.shadowColor);
		// Each channel is 1 - 1/s. A shadow scale of 2 gives 0.5; when hidden, 0.9999 gives about
		// -0.0001.
		Shader.SetGlobalColor(scaledShadowColorProperty, new Color(1.0f-1.0f/ (shadowsShown ? shadowScale : 0.9999f), 1.0f-1.0f/ (shadowsShown ? shadowScale : 0.9999f), 1.0f-1.0f/ (shadowsShown ? shadowScale : 0.9999f), 1));
		
		Vector4 bounds = new Vector4(groundPlaneBounds.min.x, groundPlaneBounds.min.z, groundPlaneBounds.size.x, groundPlaneBounds.size.z);
		Shader.SetGlobalVector(boundsProperty, bounds);
	}

	/// <summary>
	/// Also called by the clouds controller, so targetCameras[0] must be set. Each UV is (world -
	/// min) / width. For example, a view spanning x from -10 to 30 gives scale 1/40 and offset
	/// 0.25, mapping -10 to 0 and 30 to 1.
	/// </summary>
	public Vector4 GetLuxmapST() {
		Camera cam = targetCameras[0];
		// get min and max points
		Vector3 min = cam.ViewportToWorldPoint(new Vector3(0, 0, 0.5f));
		Vector3 max = cam.ViewportToWorldPoint(new Vector3(1, 1, 0.5f));
		
		Vector2 scale = new Vector2(1.0f / (max.x - min.x), 1.0f / (max.z - min.z));
		Vector2 offset = new Vector2(-min.x, -min.z);
		offset.Scale(scale);
		
		Vector4 luxmapST = new Vector4(scale.x, scale.y, offset.x, offset.y);
		return luxmapST;
	}

	void ComputeGroundPlaneBounds(Camera cam) {
		// The shadow map texel density should be propportional to the render resolution.
		// The key to keeping shadow quality consistent is to quantize the bounding box of the
		// intersection of the 3D shadow volume and the 2D view-aligned slice directly below it.
		// First quantize the XZ center then quantize the volume size.
		// Note that this only works if each shadow pixel differs only by scale, not by offset.
		
		float radiusLimit = RadiusLimit;
		
		// intersect rays with ground plane, find max ray intersection distance
		int numRays = 0;
		const float offset = 1.1f;
		const float groundPlaneHeight = MAINLAND_PLAIN_HEIGHT;
		bool groundPlaneHit = false;
		
			
		// Casts four rays, through viewport points (0,0), (1.1,0), (1.1,1.1) and (0,1.1), so the
		// right and top edges reach 10% past the view.
		for (int i = 0; i < 4; ++i) {
			Vector3 pt;	// viewport-space ray source
			switch (i) {
			default:
			case 0:
				pt = Vector3.zero;
				break;
			case 1:
				pt = Vector3.right * offset;
				break;
			case 2:
				pt = Vector3.one * offset;
				break;
			case 3:
				pt = Vector3.up * offset;
				break;
			}

			Ray ray = cam.ViewportPointToRay(pt);
			float distance = 0f;

			// All things are relative to ground plane
			Plane gprcrs = new Plane(Vector3.up, -groundPlaneHeight);
			groundPlaneHit = gprcrs.Raycast(ray, out distance);
			// if we don't hit the ground, use the extent of the ground plane limit
			if (!groundPlaneHit) {
				// A ray that misses uses the length of the limit's extents instead; for the
				// default cube that is 25·√3, about 43.3.
				distance = groundPlaneLimit.extents.magnitude;
			}
			// Never exceed the radius limit.
			if (distance > radiusLimit) {
				distance = radiusLimit;
			}
			
			numRays++;
			
			Vector3 rayCasted = ray.origin + distance * ray.direction;
			
			if (i == 0) {
				// The first hit resets the box, discarding the previous frame's bounds.
				groundPlaneBounds.SetMinMax(rayCasted, rayCasted);
			}
			else {
				groundPlaneBounds.Encapsulate(rayCasted);
			}
		}
		
		if (numRays == 0) {
			return;
		}
	
		if (groundPlaneHeight < float.MaxValue)
		{
			// Shifts copies of both corners along the scaled shadow vector, so the box also covers
			// where casters outside the view throw shadows into it.
			Vector3 expand = shadowCullingFactor * (Vector3) shadowVector;
			Vector3 minExpand = groundPlaneBounds.min + expand;
			Vector3 maxExpand = groundPlaneBounds.max + expand;
			
			groundPlaneBounds.Encapsulate(minExpand);
			groundPlaneBounds.Encapsulate(maxExpand);
		}
		
		// Shadow bounds should never exceed the user-defined limit. Intersect to make sure it doesn't.
		groundPlaneBounds = BoundsIntersect(groundPlaneBounds, groundPlaneLimit);
	}
	
	/// <summary>
	/// When the boxes overlap, returns their overlap: the larger of the mins and the smaller of the
	/// maxes. Otherwise it returns b unchanged. For example, x ranges 0..10 and 5..20 give 5..10.
	/// </summary>
	public Bounds BoundsIntersect(Bounds a, Bounds b)
	{
		Bounds ret = b;
		
		if (a.Intersects(b)) {
			Vector3 max = Vector3.Max(a.min, b.min);
			Vector3 min = Vector3.Min(a.max, b.max);
			ret.SetMinMax(max, min);
		}
		
		return ret;
	}

	/// <summary>
	/// Snaps on a 4-unit grid: the xz centre is floored and the xz extents rounded up past the next
	/// multiple. For example, centre 13.7 becomes 12, extent 9 becomes 12, and an extent of exactly
	/// 8 still grows to 12. The y axis is left unchanged.
	/// </summary>
	void QuantizeGroundPlaneBounds() {
		float res = 0.25f;	// shadow map texel density
		
		float unRes = 1.0f / res;
		
		Vector3 center = groundPlaneBounds.center;
		center.x = Mathf.Floor(center.x * res) * unRes;
		center.z = Mathf.Floor(center.z * res) * unRes;
		groundPlaneBounds.center = center;
		
		Vector3 extents = groundPlaneBounds.extents;
		extents.x = (Mathf.Floor(extents.x * res) + 1.0f) * unRes;
		extents.z = (Mathf.Floor(extents.z * res) + 1.0f) * unRes;
		groundPlaneBounds.extents = extents;
		
		
	}

	void UpdateTargetCameras()
	{
		if (!_shadowsEnabled) {
			return;
		}
		if (targetCameras.Length == 0) {
			return;
		}
		
		// We always check camera 0
		Camera cam = targetCameras[0];

		// Orthographic size covers the larger horizontal extent of the ground plane bounds.
		float orthoSize = Mathf.Max(groundPlaneBounds.extents.x, groundPlaneBounds.extents.z);
		
		Vector3 pos = cam.transform.position;
		
		// Place the cameras at the top of the limit; the near clip is always zero.
		pos.x = (groundPlaneBounds.center.x);
		pos.y = groundPlaneLimit.max.y;
		pos.z = groundPlaneBounds.center.z;
		
		// Every listed camera gets the same pose and size, so each entry must be non-null.
		foreach (Camera targetCam in targetCameras)
		{
			targetCam.transform.position = pos;
			
			targetCam.nearClipPlane = 0.0f;
			// Near clip at zero and far clip equal to the limit's height give a depth range as
			// tall as the limit.
			targetCam.farClipPlane = groundPlaneLimit.size.y;
			
			// aspect is always 1:1
			targetCam.orthographicSize = orthoSize;
			targetCam.aspect = 1;
		}

	}

	/// <summary>
	/// Renders each target with an empty culling mask so only the clear step writes to the target,
	/// then restores the original mask.
	/// </summary>
	public void ClearTargetsToBackgroundColor()
	{
		foreach (Camera targetCam in targetCameras)
		{
			int cullingMask = targetCam.cullingMask;
			targetCam.cullingMask = 0;
			targetCam.Render();
			targetCam.cullingMask = cullingMask;
		}
	}
	
	/// <summary>
	/// Static, so defaults can be published with no instance. The light vector is the shared shadow
	/// vector negated, including its w.
	/// </summary>
	public static void SetDefaultShaderParamters() {
		Shader.SetGlobalVector(shadowVectorProperty, shadowVector);
		Shader.SetGlobalVector(dirLightProperty, -shadowVector);
		Shader.SetGlobalVector(lightAmbientColorProperty, new Vector4(0.5f, 0.5f, 0.5f, 1));		
		Shader.SetGlobalVector(lightDirColorProperty, new Vector4(1, 1, 1, 1));
		Shader.SetGlobalFloat(dirLightIntensityProperty, 0.5f);
		Shader.SetGlobalFloat(ambLightIntensityProperty, 0.5f);
	}
	
	public bool ShadowsEnabled {
		// Read live from the global LOD; _shadowsEnabled is the copy refreshed by
		// UpdateShadowsEnabled.
		get { return Shader.globalMaximumLOD >= _minShaderLOD; }
	}
	
	void UpdateShadowsEnabled()
	{
		_shadowsEnabled = ShadowsEnabled;
	}
	
	public Material CloneMaterialAndFlipLightingDirection(Material mat, Shader shader)
	{
		Material ret = new Material(mat);
		ret.shader = shader;
		
		// The copy starts with mat's properties; only the copy is flipped, so mat keeps its
		// values.
		FlipLightingDirectionOnMaterial(ret);
		
		return ret;
	}
	
	
	/// <summary>
	/// Briefly turns the shared light transform 180° about y, bakes the resulting direction and a
	/// depth vector into this one material, then restores the rotation. The depth vector's w is
	/// fixed at 0.000001 instead of the shadow scale.
	/// </summary>
	public void FlipLightingDirectionOnMaterial(Material material)
	{
		if(directionalLight != null && material != null)
		{
			Vector4 depth = new Vector4(groundPlaneStart, groundPlaneScale, heightFade, 0.000001f);
			
			// Rotate the directional light 180 degrees about the y axis, turning east-west to the opposite.
			Vector3 spcLightRotateAngle0 = directionalLight.eulerAngles;
			directionalLight.eulerAngles = new Vector3(spcLightRotateAngle0.x, spcLightRotateAngle0.y + 180, spcLightRotateAngle0.z);
						
			Vector3 dir = directionalLight.TransformDirection(Vector3.forward);			
			
			material.SetVector(dirLightProperty, -dir);
			material.SetVector("g_RalraVioDepth", depth);
			
			// restore the original rotation of the directional light
			directionalLight.eulerAngles = spcLightRotateAngle0;
		}
	}
	
	
}
