/*
 * Handles the per-object side of GPU skinning for one SkinnedMeshRenderer. The skin registers with
 * its controller on Start and leaves it on OnDestroy. Its combiner assigns an object index, swaps
 * in a GPU mesh and reads the skin's clip, speed and hidden state. Play, Hide and TransformChanged
 * only record state and invalidate the skin in its combiner. GenerateAnimationTexture bakes all
 * clips into a texture and rebuilds the controller's clip table.
 */
using UnityEngine;

public class GPUSkinnedMesh : OptimizedAnimationProvider {
    public const float SAMPLE_FRAMERATE = 60f;
    public const int ANI_STRIDE = 4; // RGBA
    public const int ANI_TEX_SIZE = 512;
    public const float ANI_SCALE = 25.0f;

    public string skinId = "default";
    public SkinnedMeshRenderer skinnedRenderer;
    public Animation animationComponent;

    /// <summary>
    /// Built once by SetGpuSkinningMesh; oldSkinningMesh keeps the renderer's original mesh for
    /// RestoreCpuSkinningMesh.
    /// </summary>
    private Mesh gpuSkinningMesh;
    private Mesh oldSkinningMesh;
    [SerializeField]
    protected int objectIndex = -1;
    [SerializeField]
    protected int currentAnimClipIndex = 0;
    [SerializeField]
    protected float forwardSpeed = 0f;
    
    private GPUAnimationController animationController;
    private GPUCombinedMesh combinedMesh;
    private bool isHidden = false;
    private bool isDestroyed = false;

    public GPUAnimationController AnimationController
    {
        get { return animationController; }
    }

    public GPUCombinedMesh CombinedMesh
    {
        get { return combinedMesh; }
    }

    public int CurrentAnimClipIndex
    {
        get { return currentAnimClipIndex; }
    }

    public float ForwardSpeed
    {
        get { return forwardSpeed; }
    }

	public int ObjectIndex
    {
        get { return objectIndex; }
    }

    public bool IsDestroyed
    {
        get { return isDestroyed; }
    }

    void Start()
    {
        GPUAnimationController.SkinAdded(skinId, this);
    }

    public void AddedToCombinedMesh(GPUCombinedMesh combinedMesh, int objectIndex)
    {
        this.animationController = combinedMesh.animationController;
        this.combinedMesh = combinedMesh;

        // A different index drops the cached GPU mesh, whose uv2.y holds the old index.
        if (objectIndex != this.objectIndex)
        {
            this.gpuSkinningMesh = null;
        }

        this.objectIndex = objectIndex;
    }

    public void RemovedFromCombinedMesh()
    {
        animationController = null;
        combinedMesh = null;
    }


    public void SetGpuSkinningMesh(GPUCombinedMesh combinedMesh)
    {
        if (this.gpuSkinningMesh == null)
        {
            // Captured only the first time, so later calls made while the GPU mesh is assigned
            // keep the original.
            if (this.oldSkinningMesh == null)
            {
                this.oldSkinningMesh = skinnedRenderer.sharedMesh;
            }
            Mesh newSkinningMesh = new Mesh();
            BoneWeight[] oldbw = this.oldSkinningMesh.boneWeights;
            // uv2 stores the first bone index in x and the object index in y. Other bone
            // influences are not carried over, and a mesh without bone weights leaves uv2 at zero.
            var oldweights = new Vector2[this.oldSkinningMesh.vertexCount];
            for (var i = 0; i < oldbw.Length; i++)
            {
                oldweights[i].x = oldbw[i].boneIndex0;
                oldweights[i].y = this.objectIndex;
            }
            newSkinningMesh.vertices = this.oldSkinningMesh.vertices;
            newSkinningMesh.colors = this.oldSkinningMesh.colors;
            newSkinningMesh.triangles = this.oldSkinningMesh.triangles;
            newSkinningMesh.uv = this.oldSkinningMesh.uv;
            newSkinningMesh.uv2 = oldweights;
            this.gpuSkinningMesh = newSkinningMesh;
        }

        // The bone hierarchy under the root bone's parent is switched off while the GPU mesh is in
        // use.
        skinnedRenderer.rootBone.parent.gameObject.SetActive(false);
        skinnedRenderer.sharedMesh = this.gpuSkinningMesh;
    }

    public void RestoreCpuSkinningMesh()
    {
        if (this.oldSkinningMesh != null)
        {
            this.skinnedRenderer.sharedMesh = this.oldSkinningMesh;
        }

        skinnedRenderer.rootBone.parent.gameObject.SetActive(true);
    }

    public Texture2D GenerateAnimationTexture()
    {
        var bones = skinnedRenderer.bones;
        var mesh = skinnedRenderer.sharedMesh;
        this.animationController = GPUAnimationController.GetAnimationController(skinId); // Note: this only works if this is called AFTER the GPU Animation Controller awake in the hierarch

        if (this.animationController == null)
        {
            Debug.LogError("Need to set Combined Mesh property to create animation texture");
            return null;
        }

        Texture2D animationTex = new Texture2D(ANI_TEX_SIZE, ANI_TEX_SIZE, TextureFormat.ARGB32, false);
        animationTex.name = skinId + "_animations";
        animationTex.filterMode = FilterMode.Point;
        animationTex.wrapMode = TextureWrapMode.Repeat;

        int objId = 0;
        // Every sampled frame gets a global frame number across all clips, and each clip records
        // its first and last number.
        int numAnimClips = animationComponent.GetClipCount();
        animationController.animations = new GPUAnimationInfo[numAnimClips];
        int animInfoId = 0;
        var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (AnimationState anim in animationComponent)
        {
            animationController.animations[animInfoId] = new GPUAnimationInfo();
            animationController.animations[animInfoId].animName = anim.name;
            animationController.animations[animInfoId].beginFrame = objId;
            anim.enabled = true;
            anim.weight = 1;
            // Frames are sampled at 60 per second and truncated, so a 1.5 s clip gives 90 frames.
            // A clip shorter than 1/60 s gives none, leaving endFrame one below beginFrame.
            var totalFrames = (int)(anim.length * SAMPLE_FRAMERATE);
            for (int frame = 0; frame < totalFrames; frame++)
            {
                anim.time = frame / SAMPLE_FRAMERATE;
                animationComponent.Sample();
                var bindposes = mesh.bindposes;
                for (int bone = 0; bone < bones.Length; bone++)
                {
                    // The bone's current local-to-world matrix times its bind pose, which moves a
                    // bind-pose vertex to its animated position.
                    var mat = bones[bone].worldToLocalMatrix.inverse * bindposes[bone];
                    // Each bone-frame entry starts at texel (frame * bones + bone) * 4. For
                    // example, with 20 bones, frame 3, bone 5 starts at texel 260 of row 0. The
                    // texture holds 65536 entries.
                    var startIndex = (objId * bones.Length + bone);
                    
                    var start = mat.GetColumn(3);

                    // Out-of-range values are only logged; InverseLerp clamps them to the edge of
                    // the range.
                    if (start.x < -ANI_SCALE || start.x > ANI_SCALE
                        || start.y < -ANI_SCALE || start.y > ANI_SCALE
                        || start.z < -ANI_SCALE || start.z > ANI_SCALE)
                    {
                        Debug.LogError("Anim position is out of range! " + start.x + ", " + start.y + ", " + start.z);
                    }

                    if (min.x > start.x) min.x = start.x;
                    if (min.y > start.y) min.y = start.y;
                    if (min.z > start.z) min.z = start.z;
                    if (max.x < start.x) max.x = start.x;
                    if (max.y < start.y) max.y = start.y;
                    if (max.z < start.z) max.z = start.z;
                    // Texel 0 holds x and y, two channels each. Texel 1 holds z in red and green,
                    // and its blue and alpha are overwritten below.
                    var start1 = EncodeFloat2RGBA(Mathf.InverseLerp(-ANI_SCALE, ANI_SCALE, start.x), Mathf.InverseLerp(-ANI_SCALE, ANI_SCALE, start.y));
                    var start2 = EncodeFloat2RGBA(Mathf.InverseLerp(-ANI_SCALE, ANI_SCALE, start.z), 0);

                    // Only matrix columns 1 and 2 are stored, normalised and mapped from -1..1 to
                    // 0..1. The fourth texel of each entry stays unwritten.
                    Vector4 rotX = mat.GetColumn(1);
                    rotX.Normalize();
                    Vector4 rotY = mat.GetColumn(2);
                    rotY.Normalize();

                    Color rot2;
                    start2.b = Mathf.InverseLerp(-1, 1, rotY.x);
                    start2.a = Mathf.InverseLerp(-1, 1, rotY.y);
                    rot2.a = Mathf.InverseLerp(-1, 1, rotY.z);

                    rot2.r = Mathf.InverseLerp(-1, 1, rotX.x);
                    rot2.g = Mathf.InverseLerp(-1, 1, rotX.y);
                    rot2.b = Mathf.InverseLerp(-1, 1, rotX.z);

                    animationTex.SetPixel((startIndex * ANI_STRIDE) % ANI_TEX_SIZE, (startIndex * ANI_STRIDE) / ANI_TEX_SIZE, start1);
                    animationTex.SetPixel((startIndex * ANI_STRIDE + 1) % ANI_TEX_SIZE, (startIndex * ANI_STRIDE + 1) / ANI_TEX_SIZE, start2);
                    animationTex.SetPixel((startIndex * ANI_STRIDE + 2) % ANI_TEX_SIZE, (startIndex * ANI_STRIDE + 2) / ANI_TEX_SIZE, rot2);
                }
                objId++;
            }
            animationController.animations[animInfoId].endFrame = objId - 1;
            animInfoId++;

            // Leaves only one clip enabled at each Sample call.
            anim.enabled = false;
            anim.weight = 0;
        }

        animationTex.Apply();
        return animationTex;
    }
    /// <summary>
    /// An unknown clip name maps to clip 0, and the skin is invalidated only when the clip index or
    /// speed actually changes.
    /// </summary>
    public override void Play(string clipId, float forwardSpeed = 0f)
    {
        var changed = false;

        if (animationController == null)
        {
            animationController = GPUAnimationController.GetAnimationController(skinId); // Note: this only works if this is called AFTER the GPU Animation Controller awake in the hierarch
        }

        if (animationController != null)
        {
            int animClipIndex = animationController.GetClipIndexForAnimation(clipId);
            if (animClipIndex < 0)
            {
                animClipIndex = 0;
            }
            if (this.currentAnimClipIndex != animClipIndex)
            {
                this.currentAnimClipIndex = animClipIndex;
                changed = true;
            }
        }

        if (this.forwardSpeed != forwardSpeed)
        {
            this.forwardSpeed = forwardSpeed;
            changed = true;
        }

        if (changed) { Invalidate(); }
    }

    public override void TransformChanged()
    {
        Invalidate();
    }

    /// <summary>
    /// Has no effect until the skin is placed; placement invalidates all skins anyway.
    /// </summary>
    public override void Invalidate()
    {
        if (this.combinedMesh != null)
        {
            this.combinedMesh.InvalidateAnimationState(this);
        }
    }

    public override bool IsHidden
    {
        get { return isHidden; }
    }

    public override void Hide(bool hide)
    {
        if (hide != isHidden)
        {
            isHidden = hide;
            Invalidate();
        }
    }

    void OnDestroy()
    {
        // Set before notifying, so UpdateAnimations skips this skin while its removal is still
        // queued.
        isDestroyed = true;
        GPUAnimationController.SkinDestroyed(skinId, this);
    }

    static float frac(float value)
    {
        // Uses Truncate, so negative inputs give a negative fraction; the callers pass 0..1
        // values.
        return value - (float)System.Math.Truncate(value);
    }

    static Vector4 Frac(Vector4 value)
    {
        return new Vector4(frac(value.x), frac(value.y), frac(value.z), frac(value.w));
    }

    static public Color EncodeFloatRGBA(float val)
    {
        // Scales by powers of 255, keeps the fractions, then subtracts each next channel's share
        // so DecodeFloatRGBA's weighted sum restores the value. An input of exactly 1 yields zero
        // in every channel.
        Vector4 kEncodeMul = new Vector4(1.0f, 255.0f, 65025.0f, 160581375.0f);
        Vector4 enc = kEncodeMul * val;
        enc = Frac(enc);
        float kEncodeBit = 1.0f / 255.0f;
        enc -= new Vector4(enc.y, enc.z, enc.w, enc.w) * kEncodeBit;
        return enc;
    }

    static public Color EncodeFloat2RGBA(float val1, float val2)
    {
        // val1 goes into red and green and val2 into blue and alpha, followed by the same carry
        // subtraction across all four channels.
        Vector4 kEncodeMul = new Vector4(val1, val1 * 255.0f, val2, val2 * 255.0f);
        kEncodeMul = Frac(kEncodeMul);
        float kEncodeBit = 1.0f / 255.0f;
        kEncodeMul -= new Vector4(kEncodeMul.y, kEncodeMul.z, kEncodeMul.w, kEncodeMul.w) * kEncodeBit;
        return kEncodeMul;
    }

    static public Color EncodeVectorRGBA(Vector4 enc)
    {
        float kEncodeBit = 1.0f / 255.0f;
        // Returns y, z, w and w scaled by 1/255; x is not used.
        enc = new Vector4(enc.y, enc.z, enc.w, enc.w) * kEncodeBit;
        return enc;
    }

    static public float DecodeFloatRGBA(Vector4 enc)
    {
        Vector4 kDecodeDot = new Vector4(1.0f, 1.0f / 255.0f, 1.0f / 65025.0f, 1.0f / 160581375.0f);
        return Vector4.Dot(enc, kDecodeDot);
    }
}
