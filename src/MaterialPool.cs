using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of a template material that one object may change on its own (a fade's alpha), handed
/// out and given back so that fading peeps and vehicles do not make a new material each time. A
/// copy given back is handed out again for the same template; the taker sets what it fades.
/// </summary>
public static class MaterialPool
{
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

	private static readonly Dictionary<Material, Stack<Material>> _free = new Dictionary<Material, Stack<Material>>(new ReferenceComparer());
	private static readonly Dictionary<Material, Material> _templateOf = new Dictionary<Material, Material>(new ReferenceComparer());
	private static readonly HashSet<Material> _inUse = new HashSet<Material>(new ReferenceComparer());

	public static Material GetMaterialFromPool(Material template)
	{
		if (template == null)
		{
			return null;
		}
		Stack<Material> free;
		if (_free.TryGetValue(template, out free))
		{
			while (free.Count > 0)
			{
				Material pooled = free.Pop();
				if (pooled != null)
				{
					_inUse.Add(pooled);
					return pooled;
				}
			}
		}
		Material copy = new Material(template);
		_templateOf[copy] = template;
		_inUse.Add(copy);
		return copy;
	}

	/// <summary>
	/// Gives a copy back; a material the pool did not hand out, or one already given back, is
	/// left alone.
	/// </summary>
	public static void ReturnMaterialToPool(Material material)
	{
		Material template;
		if (material == null || !_inUse.Remove(material) || !_templateOf.TryGetValue(material, out template))
		{
			return;
		}
		Stack<Material> free;
		if (!_free.TryGetValue(template, out free))
		{
			free = new Stack<Material>();
			_free[template] = free;
		}
		free.Push(material);
	}
}
