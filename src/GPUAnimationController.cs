/*
 * Coordinates GPU skinning for all skins that share a skinId. A static registry maps the id to one
 * controller. Skins report creation and destruction through SkinAdded and SkinDestroyed, which
 * only queue them. LateUpdate later applies both queues across the GPUCombinedMesh children built
 * in Awake, then lets each combiner push changed animation state. When gpuSkinningEnabled is off,
 * the combiners hand their skins back to CPU skinning.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;


public class GPUAnimationController : MonoBehaviour
{
    public Transform combineMeshPrefab;
    public string skinId = "default";
    public bool gpuSkinningEnabled = true;
    /// <summary>
    /// Clip table indexed by clip index. GPUSkinnedMesh.GenerateAnimationTexture replaces it, and
    /// GPUCombinedMesh reads each entry's frame range when a skin's state changes.
    /// </summary>
    public GPUAnimationInfo[] animations;
    public bool updateObjectsInEditor = true;

    /// <summary>
    /// Total skin capacity. Awake splits it into combiners of at most GPUCombinedMesh.MAX_OBJS
    /// slots each.
    /// </summary>
    public int maxMeshes = 99;

    /// <summary>
    /// Set by RecombineGPUMeshes and cleared by ReenableCpuSkinMeshes. LateUpdate uses it to
    /// recombine after a disable and to restore CPU skinning only once.
    /// </summary>
    private bool isGPUSkinningActive = false;
    private GPUCombinedMesh[] meshCombiners;  
    /// <summary>
    /// Skins queued by SkinAdded but not yet placed. destroyedSkins holds placed skins whose slots
    /// must be released. RecombineGPUMeshes drains both lists.
    /// </summary>
    private List<GPUSkinnedMesh> newSkins = new List<GPUSkinnedMesh>();
    private List<GPUSkinnedMesh> destroyedSkins = new List<GPUSkinnedMesh>();
    private List<GPUSkinnedMesh> gpuskins = new List<GPUSkinnedMesh>();

    /// <summary>
    /// Keyed by skinId; a later Awake with the same id replaces the earlier entry.
    /// </summary>
    private static Dictionary<string, GPUAnimationController> animationControllers = new Dictionary<string, GPUAnimationController>(); 

    public static GPUAnimationController[] GetAllAnimationControllers()
    {
        return animationControllers.Values.ToArray();
    }

    public static void SetAllControllersEnabled(bool enabled)
    {
        GPUAnimationController[] controllers = GPUAnimationController.GetAllAnimationControllers();
        foreach (GPUAnimationController controller in controllers)
        {
            controller.gpuSkinningEnabled = enabled;
        }
    }

    public static GPUAnimationController GetAnimationController(string skinId)
    {
        // In the editor the scene is searched instead of the registry, so a controller is found
        // even if Awake never registered it. The first match by skinId wins.
        if (Application.isEditor == true)
        {
            return FindObjectsOfType(typeof(GPUAnimationController))
                .Select(o => (GPUAnimationController)o)
                .Where(ac => ac.skinId == skinId)
                .FirstOrDefault();
        }

        GPUAnimationController controller;
        animationControllers.TryGetValue(skinId, out controller);
        return controller;
    }

    public static void SkinAdded(string skinId, GPUSkinnedMesh skinmesh)
    {
        GPUAnimationController animController = GPUAnimationController.GetAnimationController(skinId);
        if (animController != null)
        {
            animController.newSkins.Add(skinmesh);
        }
    }

    public static void SkinDestroyed(string skinId, GPUSkinnedMesh skinmesh)
    {
        GPUAnimationController animController = GPUAnimationController.GetAnimationController(skinId);
        if (animController != null)
        {
            // A skin destroyed before placement only leaves the pending queue. One already in a
            // combiner is queued so its slot is freed.
            animController.newSkins.Remove(skinmesh);
            if (skinmesh.CombinedMesh != null)
            {
                animController.destroyedSkins.Add(skinmesh);
            }
        }
    }

    /// <summary>
    /// Ordinal linear search that returns -1 when no clip has the name; GPUSkinnedMesh.Play turns
    /// -1 into clip 0.
    /// </summary>
    public int GetClipIndexForAnimation(string animId)
    {
        int numAnims = animations.Length;
        for (int i = 0; i < numAnims; i++)
        {
            if (String.CompareOrdinal(animations[i].animName, animId) == 0)
            {
                return i;
            }
        }

        return -1;
    }

    void Awake()
    {
        // if we can't detect that we can use GPU Skinning, disable it
        gpuSkinningEnabled = ShouldUseGPUSkinning();

        // If GPU Skinning is disabled, we don't need to do any of the below
        if (gpuSkinningEnabled == false) { return; }

        // Registration happens only when GPU skinning stays enabled after the check above.
        animationControllers[skinId] = this;

        if (combineMeshPrefab == null || maxMeshes < 1)
        {
            Debug.LogError("GPUAnimationController MUST have a combineMeshPrefab set");
            // An empty array lets the later loops over meshCombiners run without doing anything.
            meshCombiners = new GPUCombinedMesh[0];
            return;
        }

        // Ceiling division. For example, maxMeshes 250 with MAX_OBJS 99 gives (250 + 98) / 99 = 3
        // combiners, holding 99, 99 and 52 meshes.
        int numCombiners = (maxMeshes + GPUCombinedMesh.MAX_OBJS - 1) / GPUCombinedMesh.MAX_OBJS;
        meshCombiners = new GPUCombinedMesh[numCombiners];
        int startMesh = 0;
        for (int i = 0; i < numCombiners; i++)
        {
            Transform combineGameObject = Instantiate(combineMeshPrefab, Vector3.zero, Quaternion.identity) as Transform;
            combineGameObject.parent = this.gameObject.transform;    
            GPUCombinedMesh combinedMesh = combineGameObject.gameObject.GetComponent<GPUCombinedMesh>();
            combinedMesh.skinId = skinId;
            combinedMesh.animationController = this;
            combinedMesh.startMesh = startMesh;
            combinedMesh.numMeshes = Math.Min(maxMeshes - startMesh, GPUCombinedMesh.MAX_OBJS);
            meshCombiners[i] = combinedMesh;
            startMesh += combinedMesh.numMeshes;
        }
    }

    bool ShouldUseGPUSkinning()
    {
        return false;
    }

    /// <summary>
    /// Removals run first so freed slots can be reused. Each new skin then goes to the first
    /// combiner with space. Finally every combiner rebuilds its mesh if dirty and pushes animation
    /// data.
    /// </summary>
    void RecombineGPUMeshes()
    {
        if (gpuskins == null)
        {
            gpuskins = new List<GPUSkinnedMesh>();
        }

        // Remove all destroyed meshes
        foreach (GPUSkinnedMesh skin in destroyedSkins)
        {
            if (skin.CombinedMesh != null)
            {
                skin.CombinedMesh.RemoveMesh(skin);
            }
            gpuskins.Remove(skin);
        }
        destroyedSkins.Clear();
        
        // First create a new combined mesh from all the gpu skins in the animation controller and 
        // send all their animation data to the GPUCombinedMesh
        int comb = 0;
        foreach (GPUSkinnedMesh skin in newSkins)
        {
            // comb never moves back within a pass, so full combiners are skipped for later skins.
            // If all combiners are full, the error is logged once and the remaining skins are
            // dropped when newSkins is cleared.
            while (comb < meshCombiners.Length && meshCombiners[comb].HasFreeSlots == false)
            {
                comb++;
                if (comb >= meshCombiners.Length)
                {
                    Debug.LogError("Not enough open slots in GPU mesh combiner!");
                    break;
                }
            }

            if (comb < meshCombiners.Length)
            {
                meshCombiners[comb].AddMesh(skin);
                gpuskins.Add(skin);
            }
        }

        newSkins.Clear();

        foreach (GPUCombinedMesh combiner in meshCombiners)
        {
            combiner.RecombineGPUMeshes();
            combiner.UpdateAnimations();   
        }

        isGPUSkinningActive = true;
    }

    void ReenableCpuSkinMeshes()
    {
        if (isGPUSkinningActive)
        {
            // Remove the combined meshes and mark all of the GPUCombinedMesh to reset their state
            foreach (GPUCombinedMesh combiner in meshCombiners)
            {
                combiner.ReenableCpuSkinMeshes();
            }

            isGPUSkinningActive = false;
        }
    }

    void LateUpdate()
    {
        if (gpuSkinningEnabled == true)
        {
            // Also runs while skinning is not active, which covers the first frame and re-enabling
            // after a disable.
            if (destroyedSkins.Count > 0 || newSkins.Count > 0 || isGPUSkinningActive == false)
            {
                RecombineGPUMeshes();
            }

            // Combiners with no meshes were deactivated by their own RecombineGPUMeshes and are
            // skipped here.
            foreach (GPUCombinedMesh combiner in meshCombiners)
            {
                // the GPUCombinedMesh is responsible for only updating the texture if it had any invalid animations
                if (combiner.gameObject.activeSelf)
                {
                    combiner.UpdateAnimations();
                }
            }
        }
        else if (isGPUSkinningActive == true)
        {
            ReenableCpuSkinMeshes();
        }
    }
}
