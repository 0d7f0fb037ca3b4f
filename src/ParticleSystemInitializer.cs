/*
 * Maps a sprite from an icon atlas onto a particle effect by packing the sprite's rectangle into
 * the start colour (x, y, width and height as fractions of the texture) and assigning a material
 * built from the atlas. Targets with a ParticleBatchComponent receive the colour and material on
 * that component, and a material change makes the component re-join a batch. Plain ParticleSystems
 * get startColor and the renderer's material set directly. Atlas materials are cached by the
 * source material's name in a static dictionary shared by all callers.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleSystemInitializer : MonoBehaviour
{
    [SerializeField]
    protected string _iconName;

    private static Dictionary<string, Material> _atlasMaterials = new Dictionary<string,Material>();

    public void Awake()
    {
        SetParticleFromIcon(_iconName, this.gameObject);
    }

    /// <summary>
    /// Copies only the main texture and _AlphaTex onto the manager's particle shader. A later call
    /// with a material of the same name returns the cached copy even if its textures differ.
    /// </summary>
    private static Material GetAtlasMaterial(Material originalMaterial)
    {
        if (_atlasMaterials.ContainsKey(originalMaterial.name))
        {
            return _atlasMaterials[originalMaterial.name];
        }

        Material material = new Material(ParticleBatchManager.Instance.particleShader);
        material.name = originalMaterial.name;
        material.mainTexture   = originalMaterial.mainTexture;  
        material.SetTexture("_AlphaTex",originalMaterial.GetTexture("_AlphaTex"));
        _atlasMaterials[originalMaterial.name] = material;

        return material;
    }

    public static Material GetIconMaterial(string iconName)
    {
        var atlas = SVIconManager.Instance.GetAtlasForSpriteName(iconName);

        if (atlas != null)
        {
            var sprite = atlas.GetSprite(iconName);

            if (sprite != null)
            {
                return GetAtlasMaterial(atlas.spriteMaterial);
            }
        }

        return null;
    }

    public static void SetParticleFromIcon(string iconName, GameObject obj)
    {
        var atlas = SVIconManager.Instance.GetAtlasForSpriteName(iconName);

        if (atlas != null)
        {
            var sprite = atlas.GetSprite(iconName);

            //Atlas specific code
            if (sprite != null)
            {
                var material = GetAtlasMaterial(atlas.spriteMaterial);

                var texture = atlas.texture;
                // Example: a 64×32 sprite at (128, 0) in a 512×256 texture gives (0.25, (256 − 0 −
                // 32)/256 = 0.875, 0.125, 0.125). The y value is flipped by taking it from
                // texture.height minus y minus the sprite height.
                Color uvs = new Color((float)sprite.x / (float)texture.width , (float)(texture.height - sprite.y - sprite.height) / (float)texture.height, (float)(sprite.width) / (float)(texture.width), (float)sprite.height / (float)(texture.height));

                //we prefer to use particlebatch comp
                var pContainer = obj.GetComponent<ParticleBatchComponent>();
			    if(pContainer == null)
			    {
				    ParticleSystem system = obj.GetComponent<ParticleSystem>();
				    if (system != null)
				    {
					    system.startColor = uvs;
					    if (material != null)
					    {
						    system.GetComponent<Renderer>().sharedMaterial = material;
					    }
				    }
			    }
			    else
			    {
				    pContainer.color = uvs;
                    pContainer.useColor = true;

					Material previousMaterial = pContainer.material;
				    pContainer.material = material;
                    // Re-batch only when the material actually changed, because RefreshBatch
                    // leaves the current batch and joins one again.
                    if(previousMaterial != material)
                    {
                        pContainer.RefreshBatch();
                    }
			    }
            }
        }
    }

    public static void SetParticleColor(Color color, GameObject obj)
    {
        //we prefer to use particlebatch comp
        var pContainer = obj.GetComponent<ParticleBatchComponent>();
        if (pContainer == null)
        {
            ParticleSystem system = obj.GetComponent<ParticleSystem>();
            if (system != null)
            {
                system.startColor = color;
            }
        }
        else
        {
            // No re-batch is needed here because the batch reads color from the component on every
            // emit.
            pContainer.useColor = true;
            pContainer.color = color;
        }
    }

    public static void SetParticleAtlasIndex(int atlasIndex, GameObject obj, Material material = null)
    {
        var pContainer = obj.GetComponent<ParticleBatchComponent>();
        if (pContainer == null)
        {
            // Index into a 4×4 grid whose row 0 is at the top. Example: index 6 is column 2 and
            // row 1, giving x = 0.5 and y = 1 − 0.25 − 0.25 = 0.5, with each cell 0.25 wide and
            // tall.
            var x = ((float)(atlasIndex % 4) / 4.0f);
            var y = 1.0f - (float)((int)(atlasIndex / 4)) / 4.0f - 0.25f;
            Color color = new Color(x, y, 0.25f, 0.25f);

            ParticleSystem system = obj.GetComponent<ParticleSystem>();
            if (system != null)
            {
                system.startColor = color;
                if (material != null)
                {
                    system.GetComponent<Renderer>().sharedMaterial = material;
                }
            }
        }
        else
        {
            var x = ((float)(atlasIndex % 4) / 4.0f);
            var y = 1.0f - (float)((int)(atlasIndex / 4)) / 4.0f - 0.25f;
            Color color = new Color(x, y, 0.25f, 0.25f);
            pContainer.useColor = true;
            pContainer.color = color;
            Material previousMaterial = pContainer.material;
            // A null material is stored as well, so omitting the argument clears the component's
            // material and re-batches it if a material was set before.
            pContainer.material = material;
            if (previousMaterial != material)
            {
                pContainer.RefreshBatch();
            }
        }
    }
}
