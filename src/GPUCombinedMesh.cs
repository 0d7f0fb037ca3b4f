/*
 * Merges up to MAX_OBJS GPU-skinned meshes into one mesh. Each skin gets an object index. Its
 * position, facing, clip frame range, start time and speed go into texels of a small ARGB texture
 * and into _ObjectInfo material vectors. AddMesh and RemoveMesh only mark the mesh dirty;
 * RecombineGPUMeshes rebuilds it and invalidates every skin, and UpdateAnimations then writes only
 * what changed. Three textures rotate so the one bound to the material is never edited in place,
 * and each keeps its own record of the values written into it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class GPUCombinedMesh : MonoBehaviour {

    public const int POS_TEX_SIZE = 32;
    /// <summary>
    /// Each object reserves four texels; UpdateAnimations writes the first three, one per position
    /// axis.
    /// </summary>
    public const int POS_STRIDE = 4; // RGBA
    /// <summary>
    /// Positions are mapped from -POS_RANGE..POS_RANGE onto 0..1 before packing.
    /// </summary>
    public const float POS_RANGE = 10000.0f;

    public const int MAX_OBJS = 99;
    static Vector3 HIDDEN_POSITION = new Vector3(-100000.0f, 0, -100000.0f);

    public int startMesh;           // the first mesh being managed by this combiner
    public int numMeshes;           // the number of meshes that this combiner manages
    public string skinId = "default";
    public GPUAnimationController animationController;
    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    /// <summary>
    /// Object indexes are held by the skins and need not match positions in this list.
    /// </summary>
    List<GPUSkinnedMesh> gpuskins = new List<GPUSkinnedMesh>(MAX_OBJS);
    /// <summary>
    /// Indexes released by RemoveMesh; AddMesh reuses the oldest first.
    /// </summary>
    List<int> freeObjectIndexes = new List<int>();
    bool combinedMeshDirty = true;
    bool isCombinedMeshActive = false;
    Texture2D[] objectTex;
    int curObjectTex;
    /// <summary>
    /// For each texture, the last start position and facing written per object index. curClipId,
    /// curTime and curSpeed are shared by all three textures.
    /// </summary>
    Vector3[][] prevStart = new[] { new Vector3[MAX_OBJS], new Vector3[MAX_OBJS], new Vector3[MAX_OBJS] };
    Vector3[][] prevForward = new[] { new Vector3[MAX_OBJS], new Vector3[MAX_OBJS], new Vector3[MAX_OBJS] };
    int[] curClipId = new int[MAX_OBJS];
    float[] curTime = new float[MAX_OBJS];
    float[] curSpeed = new float[MAX_OBJS];
    List<GPUSkinnedMesh> invalidSkinAnims = new List<GPUSkinnedMesh>(MAX_OBJS);
    int editorFirstInvalid = 0;

    void Awake() {
        objectTex = new Texture2D[3];
        for (int i = 0; i < 3; i++)
        {
            objectTex[i] = new Texture2D(POS_TEX_SIZE, POS_TEX_SIZE, TextureFormat.ARGB32, false);
            objectTex[i].wrapMode = TextureWrapMode.Repeat;
            objectTex[i].filterMode = FilterMode.Point;
            objectTex[i].anisoLevel = 0;
        }
        // Reading material gives this renderer its own material instance, so _ObjectTex and
        // _ObjectInfo are not shared with other renderers.
        meshRenderer.material.SetTexture("_ObjectTex", objectTex[curObjectTex]);
    }

    public int MeshCount
    {
        get { return gpuskins.Count; }
    }

    public bool HasFreeSlots
    {
        get { return gpuskins.Count < MAX_OBJS; }
    }

    public void AddMesh(GPUSkinnedMesh gpumesh)
    {
        if (gpuskins.Count + 1 > MAX_OBJS)
        {
            throw new Exception("Too many objects in GPU skin combiner");
        }

        int index = gpuskins.Count;
        // A freed index is preferred over the next new one. With 0, 1 and 2 in use and 1 removed,
        // the next skin gets 1.
        if (freeObjectIndexes.Count > 0)
        {
            index = freeObjectIndexes[0];
            freeObjectIndexes.RemoveAt(0);
        }

        gpuskins.Add(gpumesh);
        gpumesh.AddedToCombinedMesh(this, index);

        combinedMeshDirty = true;
	}

    public void RemoveMesh(GPUSkinnedMesh gpumesh)
    {
        if (gpumesh.CombinedMesh != this) { return; }

        // Removing the last skin also empties the free list, so numbering restarts at 0.
        if (gpuskins.Count == 1)
        {
            invalidSkinAnims.Remove(gpumesh);
            ClearMeshes();
            gpumesh.RemovedFromCombinedMesh();
        }
        else
        {
            // Remove the mesh and return its object index
            freeObjectIndexes.Add(gpumesh.ObjectIndex);
            gpuskins.Remove(gpumesh);
            invalidSkinAnims.Remove(gpumesh);
            gpumesh.RemovedFromCombinedMesh();

            combinedMeshDirty = true;
        }
    }

    public void ClearMeshes()
    {
        gpuskins.Clear();
        freeObjectIndexes.Clear();

        combinedMeshDirty = true;
    }

    /// <summary>
    /// Does nothing unless AddMesh, RemoveMesh, ClearMeshes or ReenableCpuSkinMeshes marked the
    /// mesh dirty.
    /// </summary>
    public void RecombineGPUMeshes()
    {
        if (combinedMeshDirty == false) { return; }

        // Recombine the meshes
        CombineInstance[] combienable = new CombineInstance[gpuskins.Count];
        for (int i = 0; i < gpuskins.Count; i++)
        {
            // Must run before sharedMesh is read below, so the combined mesh is built from meshes
            // that carry the object index in uv2.
            gpuskins[i].SetGpuSkinningMesh(this);
            
            combienable[i].mesh = gpuskins[i].skinnedRenderer.sharedMesh;
            // Every part uses this combiner's own matrix; per-object placement comes from the
            // texture data, not from the skins' transforms.
            combienable[i].transform = transform.localToWorldMatrix;

            // Turn off the game object because we can't turn off the skinned mesh anymore and expect it to update animation
            gpuskins[i].gameObject.SetActive(false);
        }

        Mesh comb = new Mesh();
        comb.name = skinId + "_combined_mesh";
        comb.CombineMeshes(combienable);
        // A fixed large box replaces the computed bounds, so culling does not depend on the raw
        // combined vertex positions.
        comb.bounds = new Bounds(new Vector3(0,0,0), new Vector3(POS_RANGE, POS_RANGE, POS_RANGE));

        // Free up the old mesh memory
        Destroy(meshFilter.sharedMesh);
        // Save the new mesh
        meshFilter.sharedMesh = comb;
        // turn off the game object if we have no meshes
        gameObject.SetActive(gpuskins.Count > 0);
      
        Vector3 HIDDEN_POSITION = new Vector4(0.00000123f, 0.00000456f, 0.000000789f);
        Vector3 HIDDEN_DIR = new Vector4(0.00000123f, 0.00000456f, 0.000000789f).normalized;
        // Sentinel values and a clip of -1 make every skin differ from the cache, so the full
        // invalidation below rewrites all of them.
        for (int i = 0; i < MAX_OBJS; i++)
        {
            prevStart[0][i] = prevStart[1][i] = prevStart[2][i] = HIDDEN_POSITION;
            prevForward[0][i] = prevForward[1][i] = prevForward[2][i] = HIDDEN_DIR;
            curClipId[i] = -1;
            curSpeed[i] = -1;
        }
    
        combinedMeshDirty = false;
        isCombinedMeshActive = true;

        // Need to update all the animations (for the new mesh)
        InvalidateAllAnimationStates();
    }

    public void ReenableCpuSkinMeshes()
    {
        // Marking the mesh dirty makes the next RecombineGPUMeshes rebuild it from the skins still
        // listed.
        if (isCombinedMeshActive == true)
        {
            // Replace the combined mesh with an empty one
            Destroy(meshFilter.sharedMesh);
            meshFilter.sharedMesh = new Mesh();

            // Restore cpu skinning for all the objects in the combined mesh
            for (int i = 0; i < gpuskins.Count; i++)
            {
                gpuskins[i].RestoreCpuSkinningMesh();
                // Turn the object back on
                gpuskins[i].gameObject.SetActive(true);
            }

            isCombinedMeshActive = false;
            combinedMeshDirty = true;
        }
    }
    
    public void InvalidateAnimationState(GPUSkinnedMesh skin)
    {
        if (!invalidSkinAnims.Contains(skin))
        {
            invalidSkinAnims.Add(skin);
        }
    }

    public void InvalidateAllAnimationStates()
    {
        // May add skins that are already listed; the second visit finds nothing changed and writes
        // nothing.
        invalidSkinAnims.AddRange(gpuskins);
    }
    
    public void UpdateAnimations()
    {
        // HACK: Try to figure out why some things aren't updating
        if (Application.isEditor && animationController.updateObjectsInEditor && invalidSkinAnims.Count == 0)
        {
            // With nothing invalid, the editor re-checks every 30th skin from an offset that
            // shifts by one per call, so each skin is revisited within 30 calls.
            for (int i = editorFirstInvalid; i < gpuskins.Count; i += 30) // magic number to pick some arbitrary objects
            {
                invalidSkinAnims.Add(gpuskins[i]);
            }
            editorFirstInvalid += 1;
            if (editorFirstInvalid >= gpuskins.Count)
            {
                editorFirstInvalid = 0;
            }
        }

        // Figure out what animations need to be updated
        if (invalidSkinAnims.Count > 0)
        {
            var prevStartCur = prevStart[curObjectTex];
            var prevForwardCur = prevForward[curObjectTex];
            int nextTex = (curObjectTex + 1) % 3;
            var prevStartNext = prevStart[nextTex];
            var prevForwardNext = prevForward[nextTex];
            var texNext = objectTex[nextTex];
            var mat = meshRenderer.material;
            bool changed = false;

            var invalidSkinAnims = this.invalidSkinAnims;
            // Stage 0 checks the invalid skins and stops at the first one that changed. If any
            // changed, the next texture becomes current and stage 1 re-checks every skin against
            // that texture's own record. This matters because a texture only receives partial
            // writes and must be fully up to date before it is bound.
            for (int stage = 0; stage < 2; stage++)
            {
                int n = invalidSkinAnims.Count;
                for (int j = 0; j < n; j++)
                {
                    var skin = invalidSkinAnims[j];
                    if (skin.IsDestroyed) { continue; }
                    Transform target = skin.transform.parent;

                    var i = skin.ObjectIndex;                    
                    var curDir = target.forward;
                    float curSpeed = skin.ForwardSpeed;
                    var curStart = !skin.IsHidden ? target.localPosition : HIDDEN_POSITION;


                    var curClip = skin.CurrentAnimClipIndex;
                    // A new facing, speed or clip rewrites all three axis texels.
                    var dirChanged = curDir != prevForwardCur[i] || curSpeed != this.curSpeed[i] || curClipId[i] != curClip;
                    if (dirChanged) { prevForwardNext[i] = curDir; }

                    var prev = prevStartCur[i];
                    bool skinChanged = false;
                    // Predicts the position from the last written start, facing, time and speed.
                    // For example, speed 2 for 0.5 s along (0, 0, 1) predicts z one unit ahead. An
                    // axis is rewritten only if the actual value is more than 0.1 away.
                    if (curSpeed != 0) prev += prevForwardCur[i] * ((Time.time - this.curTime[i]) * curSpeed);

                    if (dirChanged || Mathf.Abs(curStart.x - prev.x) > 0.1)
                    {
                        // EncodeFloatRGBA packs the axis, and its alpha is then replaced by the
                        // facing component. For example, x = 2500 maps to 0.625, and a facing x of
                        // 0 gives alpha 0.5.
                        var color = GPUSkinnedMesh.EncodeFloatRGBA(Mathf.InverseLerp(-POS_RANGE, POS_RANGE, curStart.x));
                        color.a = Mathf.InverseLerp(-1, 1, curDir.x);
                        // Object i starts at texel i * 4 in row-major order; i = 10 gives texel
                        // 40, which is column 8 of row 1.
                        texNext.SetPixel((i * POS_STRIDE) % POS_TEX_SIZE, (i * POS_STRIDE) / POS_TEX_SIZE, color);
                        prevStartNext[i].x = curStart.x;
                        changed = skinChanged = true;
                    }
                    if (dirChanged || Mathf.Abs(curStart.y - prev.y) > 0.1)
                    {
                        var color = GPUSkinnedMesh.EncodeFloatRGBA(Mathf.InverseLerp(-POS_RANGE, POS_RANGE, curStart.y));
                        color.a = Mathf.InverseLerp(-1, 1, curDir.y);
                        texNext.SetPixel((i * POS_STRIDE + 1) % POS_TEX_SIZE, (i * POS_STRIDE + 1) / POS_TEX_SIZE, color);
                        prevStartNext[i].y = curStart.y;
                        changed = skinChanged = true;
                    }
                    if (dirChanged || Mathf.Abs(curStart.z - prev.z) > 0.1)
                    {
                        var color = GPUSkinnedMesh.EncodeFloatRGBA(Mathf.InverseLerp(-POS_RANGE, POS_RANGE, curStart.z));
                        color.a = Mathf.InverseLerp(-1, 1, curDir.z);
                        texNext.SetPixel((i * POS_STRIDE + 2) % POS_TEX_SIZE, (i * POS_STRIDE + 2) / POS_TEX_SIZE, color);
                        prevStartNext[i].z = curStart.z;
                        changed = skinChanged = true;
                    }
                    if (dirChanged || skinChanged)
                    {
                        // The vector holds the clip's first and last baked frame, the write time
                        // and the speed; curTime anchors the next prediction.
                        mat.SetVector("_ObjectInfo" + i, new Vector4(animationController.animations[curClip].beginFrame, animationController.animations[curClip].endFrame, Time.time, curSpeed));
                        this.curClipId[i] = curClip;
                        this.curTime[i] = Time.time;
                        this.curSpeed[i] = curSpeed;

                        if (curObjectTex != nextTex)
                        {
                            break;
                        }
                    }
                }

                if (changed && curObjectTex != nextTex)
                {
                    curObjectTex = nextTex;
                    prevStartCur = prevStart[curObjectTex];
                    prevForwardCur = prevForward[curObjectTex];
                    // Stage 1 walks all skins; because curObjectTex now equals nextTex, the loop
                    // ends after that pass.
                    invalidSkinAnims = gpuskins;
                }
                else
                {
                    break;
                }
            }

            if (changed)
            {
                texNext.Apply();
                mat.SetTexture("_ObjectTex", texNext);
            }

            // Clears the field, not the local, which may point at gpuskins after stage 0.
            this.invalidSkinAnims.Clear();
        }
    }
}
