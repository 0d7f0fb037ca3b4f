// Stand-in for UnityEngine.LayerMask (engine stand-in): a bit mask of layers, and the project's layer names.
// Layers 0-7 are the engine's built-in ones; the game's own layers follow from 8 in a fixed order, so a
// number means the same layer in every run. The game's UI lives on "2D_UI" (13, SVUIManager.UI_LAYER), which UI
// prefabs give as their "layer".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] LayerNames = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Entities", "Peep", "ConstructionSite", "Tree", "Overlay", "2D_UI", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
		};

		private int _mask;

		public int value
		{
			get { return _mask; }
			set { _mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask._mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask._mask = intVal;
			return mask;
		}

		/// <summary>The layer number with this name, or -1.</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			return Array.IndexOf(LayerNames, layerName);
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < LayerNames.Length ? LayerNames[layer] : "";
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				int layer = NameToLayer(layerName);
				if (layer >= 0)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
