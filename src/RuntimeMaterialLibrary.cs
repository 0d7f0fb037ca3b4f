using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the effect variants of the game's materials at run time: the same material (textures,
/// colours and values) on the shader of an effect (vertex animation, selection pulse, vertex
/// colour tint, fade, pushback grey-out).
///
/// GetEffectMaterial hands out one shared variant per material and effect. GetEffectMaterialFromPool
/// hands out a variant the caller owns (its values may be changed per object) until it gives it
/// back with ReturnEffectMaterialToPool, after which it is handed out again. Every variant knows the
/// material it was made from, so asking a variant for another effect (or for NONE, the original)
/// starts from that original.
/// </summary>
public class RuntimeMaterialLibrary : MonoBehaviour
{
	public enum MaterialEffect
	{
		NONE,
		SQUISH_ANIM,
		SQUISH_ANIM_TRANS,
		PULSE_SELECTED,
		COLOR_VERT,
		FADE,
		PUSHBACK
	}

	/// <summary>
	/// The effects for opaque, transparent and vertex-coloured materials at rest.
	/// </summary>
	public static readonly MaterialEffect[] NORMAL_MATERIALS = new MaterialEffect[] { MaterialEffect.NONE, MaterialEffect.NONE, MaterialEffect.COLOR_VERT };

	/// <summary>
	/// The effects for opaque, transparent and vertex-coloured materials of a building locked out
	/// by a pushback event.
	/// </summary>
	public static readonly MaterialEffect[] PUSHBACK_MATERIALS = new MaterialEffect[] { MaterialEffect.PUSHBACK, MaterialEffect.PUSHBACK, MaterialEffect.PUSHBACK };

	/// <summary>
	/// The effects for opaque, transparent and vertex-coloured materials of a selected, pulsing
	/// building.
	/// </summary>
	public static readonly MaterialEffect[] PULSING_MATERIALS = new MaterialEffect[] { MaterialEffect.PULSE_SELECTED, MaterialEffect.SQUISH_ANIM_TRANS, MaterialEffect.PULSE_SELECTED };

	private class VariantInfo
	{
		public Material original;
		public MaterialEffect effect;
		public bool pooled;
		public bool inUse;
	}

	private struct VariantKey
	{
		public Material original;
		public MaterialEffect effect;
		public Shader shader;
	}

	private class VariantKeyComparer : IEqualityComparer<VariantKey>
	{
		public bool Equals(VariantKey a, VariantKey b)
		{
			return ReferenceEquals(a.original, b.original) && a.effect == b.effect && ReferenceEquals(a.shader, b.shader);
		}

		public int GetHashCode(VariantKey key)
		{
			int hash = key.original != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(key.original) : 0;
			hash = hash * 31 + (int)key.effect;
			return hash * 31 + (key.shader != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(key.shader) : 0);
		}
	}

	private class ReferenceComparer : IEqualityComparer<Material>
	{
		public bool Equals(Material a, Material b)
		{
			return ReferenceEquals(a, b);
		}

		public int GetHashCode(Material m)
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(m);
		}
	}

	// Shared variants, one per original, effect and shader.
	private static readonly Dictionary<VariantKey, Material> _shared = new Dictionary<VariantKey, Material>(new VariantKeyComparer());
	// Pooled variants given back and free to hand out again.
	private static readonly Dictionary<VariantKey, Stack<Material>> _free = new Dictionary<VariantKey, Stack<Material>>(new VariantKeyComparer());
	// Every variant made, with where it came from.
	private static readonly Dictionary<Material, VariantInfo> _variants = new Dictionary<Material, VariantInfo>(new ReferenceComparer());

	/// <summary>
	/// The material a variant was made from (the material itself when it is no variant).
	/// </summary>
	private static Material GetOriginal(Material material)
	{
		VariantInfo info;
		if (material != null && _variants.TryGetValue(material, out info))
		{
			return info.original;
		}
		return material;
	}

	private static Shader GetEffectShader(Material original, MaterialEffect effect)
	{
		bool transparent = original.shader != null && original.shader.renderQueue == 3000;
		switch (effect)
		{
			case MaterialEffect.SQUISH_ANIM:
				return Shader.Find("SimCity/VertexAnimation");
			case MaterialEffect.SQUISH_ANIM_TRANS:
				return Shader.Find("SimCity/VertexAnimation Transparent");
			case MaterialEffect.PULSE_SELECTED:
				return Shader.Find(transparent ? "SimCity/PulseSelected Transparent" : "SimCity/PulseSelected");
			case MaterialEffect.COLOR_VERT:
				return Shader.Find(transparent ? "SimCity/VertexColor Transparent" : "SimCity/VertexColor");
			case MaterialEffect.FADE:
				return Shader.Find("SimCity/Fade Transparent");
			case MaterialEffect.PUSHBACK:
				return Shader.Find(transparent ? "SimCity/Pushback Transparent" : "SimCity/Pushback");
		}
		return original.shader;
	}

	private static Material MakeVariant(Material original, MaterialEffect effect, Shader shader, bool pooled)
	{
		Material variant = new Material(original);
		variant.shader = shader != null ? shader : GetEffectShader(original, effect);
		variant.name = original.name + "_" + effect;
		if (effect == MaterialEffect.FADE)
		{
			variant.SetFloat("_Fade", 1f);
		}
		_variants[variant] = new VariantInfo { original = original, effect = effect, pooled = pooled, inUse = pooled };
		return variant;
	}

	/// <summary>
	/// The key of the variant of the material for the effect and shader. False when no variant is
	/// wanted, original then being the answer: null for no material, the original for NONE without
	/// a shader.
	/// </summary>
	private static bool TryGetVariantKey(Material material, MaterialEffect effect, Shader shader, out Material original, out VariantKey key)
	{
		key = default(VariantKey);
		if (material == null)
		{
			original = null;
			return false;
		}
		original = GetOriginal(material);
		if (effect == MaterialEffect.NONE && shader == null)
		{
			return false;
		}
		key = new VariantKey { original = original, effect = effect, shader = shader };
		return true;
	}

	/// <summary>
	/// The shared variant of the material for the effect (the original for NONE). A shader given
	/// replaces the effect's own.
	/// </summary>
	public static Material GetEffectMaterial(Material material, MaterialEffect effect, Shader shader = null)
	{
		Material original;
		VariantKey key;
		if (!TryGetVariantKey(material, effect, shader, out original, out key))
		{
			return original;
		}
		Material variant;
		if (!_shared.TryGetValue(key, out variant) || variant == null)
		{
			variant = MakeVariant(original, effect, shader, false);
			_shared[key] = variant;
		}
		return variant;
	}

	/// <summary>
	/// A variant of the material for the effect that the caller owns until it gives it back (the
	/// original, not pooled, for NONE). A shader given replaces the effect's own.
	/// </summary>
	public static Material GetEffectMaterialFromPool(Material material, MaterialEffect effect, Shader shader = null)
	{
		Material original;
		VariantKey key;
		if (!TryGetVariantKey(material, effect, shader, out original, out key))
		{
			return original;
		}
		Stack<Material> free;
		if (_free.TryGetValue(key, out free))
		{
			while (free.Count > 0)
			{
				Material pooled = free.Pop();
				if (pooled != null)
				{
					_variants[pooled].inUse = true;
					return pooled;
				}
			}
		}
		return MakeVariant(original, effect, shader, true);
	}

	/// <summary>
	/// Gives back a variant handed out by GetEffectMaterialFromPool; anything else is left alone.
	/// </summary>
	public static void ReturnEffectMaterialToPool(Material material)
	{
		VariantInfo info;
		if (material == null || !_variants.TryGetValue(material, out info) || !info.pooled || !info.inUse)
		{
			return;
		}
		info.inUse = false;
		VariantKey key = new VariantKey { original = info.original, effect = info.effect, shader = null };
		if (material.shader != GetEffectShader(info.original, info.effect))
		{
			key.shader = material.shader;
		}
		Stack<Material> free;
		if (!_free.TryGetValue(key, out free))
		{
			free = new Stack<Material>();
			_free[key] = free;
		}
		free.Push(material);
	}

	/// <summary>
	/// Whether the material is a vertex-colour tint variant (its colours come from the mesh).
	/// </summary>
	public static bool IsColoredMaterial(Material material)
	{
		VariantInfo info;
		return material != null && _variants.TryGetValue(material, out info) && info.effect == MaterialEffect.COLOR_VERT;
	}

	/// <summary>
	/// Puts the shared variant for the effect on every renderer under the object (particles
	/// excepted); NONE puts the originals back.
	/// </summary>
	public static void ApplyEffectToObject(GameObject go, MaterialEffect effect)
	{
		if (go == null)
		{
			return;
		}
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] == null || renderers[i] is ParticleSystemRenderer || renderers[i].sharedMaterial == null)
			{
				continue;
			}
			renderers[i].sharedMaterial = GetEffectMaterial(renderers[i].sharedMaterial, effect);
		}
	}
}
