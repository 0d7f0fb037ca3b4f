/*
 * Keeps references to the object's MeshFilter and MeshRenderer and copies another instance's
 * shared mesh and materials onto them.
 */
using UnityEngine;

public class SVMeshUpdate : MonoBehaviour {

    public MeshFilter targetMeshFilter;

    public MeshRenderer targetRenderer;



	void Awake ()
    {
        UpdateData();
	}

    public  void UpdateData()
    {
        // Inspector-assigned references are kept; the lookup fills only null ones.
        if (targetMeshFilter == null)
        {
            targetMeshFilter = gameObject.GetComponent<MeshFilter>();
        }

        if (targetRenderer == null)
        {
            targetRenderer = gameObject.GetComponent<MeshRenderer>();
        }
    }


    public void UpdateMeshAndMaterials(SVMeshUpdate sourceMeshUpdate)
    {
        if (sourceMeshUpdate != null)
        {
            // Both sides resolve their components first, which covers a source whose Awake has not
            // run.
            UpdateData();
            sourceMeshUpdate.UpdateData();

            // Each part copies on its own; a missing component on either side skips only that
            // part.
            if (targetMeshFilter != null && sourceMeshUpdate.targetMeshFilter != null)
            {
                targetMeshFilter.sharedMesh = sourceMeshUpdate.targetMeshFilter.sharedMesh;
            }

            if (targetRenderer != null && sourceMeshUpdate.targetRenderer != null)
            {
                targetRenderer.sharedMaterials = sourceMeshUpdate.targetRenderer.sharedMaterials;
            }
        }
    }


}
