/*
 * On wake, swaps the renderer's shared materials slot by slot for ones loaded by name. A slot
 * keeps its current material when its name is empty, loading returns null, or the index has no
 * slot.
 */
using UnityEngine;

public class DynamicMaterialLoader : MonoBehaviour
{
    public string[] materialsList = null;
    private Renderer _rendererComponent = null;

    private void Awake()
    {
        this._rendererComponent = base.GetComponent<Renderer>();
        if (null != this._rendererComponent)
        {
            Material[] materials = this._rendererComponent.sharedMaterials;
            for (int i = 0; i < this.materialsList.Length; ++i)
            {
                string materialName = this.materialsList[i];
                if (!string.IsNullOrEmpty(materialName))
                {
                    Material newMat = SVAssetManager.Load<Material>(materialName);
                    if (null != newMat && i < materials.Length)
                    {
                        materials[i] = newMat;
                    }
                }
            }
            // Writing the edited array back applies the changes to the renderer.
            this._rendererComponent.sharedMaterials = materials;
        }
    }
}
