/*
 * Combines the meshes of a list of registered references into one dynamic mesh on a root object.
 * AddMesh and RemoveMesh only edit the list, so UpdateMergedMesh must be called to rebuild the
 * mesh; Clear calls it itself. The merged renderer is created lazily and copies the first
 * reference's material. SetMergedMeshShown swaps visibility between the merged renderer and the
 * separate renderers.
 */
using System;
using System.Collections.Generic;
using Tellatra;
using UnityEngine;

public class MeshMergeContainer
{
    private GameObject _meshObject;
    private CombineInstance[] _combineInstances;

    private List<IMeshReference> _meshes = new List<IMeshReference>();

    private MeshRenderer _mergedMeshRenderer;

    public MeshMergeContainer(GameObject rootObject)
    {
        _meshObject = rootObject;
        if(_meshObject.GetComponent<MeshFilter>() == null)
            _meshObject.AddComponent<MeshFilter>();
        // Each container gives the root a fresh shared mesh, replacing any mesh already on its
        // filter; UpdateMergedMesh later clears and refills it.
        _meshObject.GetComponent<MeshFilter>().sharedMesh = new Mesh();
    }

    public void AddMesh(IMeshReference mesh)
    {
        _meshes.Add(mesh);
    }

    public bool ContainsMesh(IMeshReference mesh)
    {
        return _meshes.Contains(mesh);
    }

    public void RemoveMesh(IMeshReference mesh)
    {
        _meshes.Remove(mesh);
    }

    public void Clear()
    {
        _meshes.Clear();
        UpdateMergedMesh();
    }

    public void UpdateMergedMesh()
    {
        // The renderer is created only once the first reference has a renderer; until then the
        // method returns without building anything.
        if(_mergedMeshRenderer == null && _meshes.Count > 0 && _meshes[0] != null && _meshes[0].Renderer != null)
        {
            _mergedMeshRenderer = _meshObject.AddComponent<MeshRenderer>();
            _mergedMeshRenderer.useLightProbes = false;
            _mergedMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            _mergedMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _mergedMeshRenderer.receiveShadows = false;
            _mergedMeshRenderer.sharedMaterial = _meshes[0].Renderer.sharedMaterial;
        }

        if(_mergedMeshRenderer == null)
            return;

        if(_combineInstances == null)
            _combineInstances = new CombineInstance[_meshes.Count];

        // Resizing keeps the earlier entries; for example, growing from 3 to 5 adds new instances
        // only at indices 3 and 4.
        int previousLength = _combineInstances.Length;
        Array.Resize( ref _combineInstances, _meshes.Count );

        for( int i = previousLength; i < _combineInstances.Length; ++i )
        {
            _combineInstances[i] = new CombineInstance();
        }

        for( int i = 0; i < _meshes.Count; ++i )
        {
            if( _meshes[i].Renderer == null )
                continue;

            // An inactive object keeps its slot but contributes no mesh to the combined result.
            if( !_meshes[i].Renderer.gameObject.activeInHierarchy )
            {
                _combineInstances[i].mesh = null;
                continue;
            }

            if( _meshes[i].Filter != null )
                _combineInstances[i].mesh = _meshes[i].Filter.mesh;

            _combineInstances[i].transform = _meshes[i].Renderer.transform.localToWorldMatrix;
        }

        // null out excess combine instances
        for( int i = _meshes.Count; i < _combineInstances.Length; ++i )
        {
            _combineInstances[i].mesh = null;
        }

        Mesh combinedMesh = _meshObject.GetComponent<MeshFilter>().sharedMesh;
        combinedMesh.Clear();
        combinedMesh.CombineMeshes( _combineInstances );
        combinedMesh.MarkDynamic();
    }

    public void SetMergedMeshShown(bool show)
    {
        if( _mergedMeshRenderer != null )
        {
            _mergedMeshRenderer.enabled = show;

            // The separate renderers are set to the opposite state so the merged copy and the
            // separate copies are not drawn together.
            SetRenderersShown( !show );
        }
    }

    private void SetRenderersShown(bool show)
    {
        for( int i = 0; i < _meshes.Count; ++i )
        {
            MeshRenderer renderer = _meshes[i].Renderer;
            if( renderer != null )
                renderer.enabled = show;
        }
    }
}
