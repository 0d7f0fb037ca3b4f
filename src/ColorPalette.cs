/*
 * A named array of Color32 values with an indexer over it, plus static helpers that compare
 * palettes index by index on red, green and blue only.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

[Serializable()]
[StructLayout(LayoutKind.Sequential)]
public class ColorPalette {
	public string name;
	public Color32[] palette;

	public Color32 this[int i]
	{
		get { return palette[i]; }
		set { palette[i] = value; }
	}

	/// <summary>
	/// Returns false on a length mismatch without looking at any color; otherwise stops at the
	/// first index whose RGB differs.
	/// </summary>
	public static bool PaletteColorsAreEqual(Color32[] paletteOne, Color32[] paletteTwo){
		bool isEqual = true;
		if(paletteOne.Length == paletteTwo.Length){
			for(int i = 0; i < paletteOne.Length; i++){
				if(!Color32AreEqual(paletteOne[i], paletteTwo[i])){
					isEqual = false;
					break;
				}
			}
		}else{
			isEqual = false;
		}
		return isEqual;
	}

	/// <summary>
	/// Alpha is ignored, so two colors that differ only in alpha count as equal.
	/// </summary>
	public static bool Color32AreEqual(Color32 colorOne, Color32 colorTwo){
		return colorOne.r == colorTwo.r && colorOne.g == colorTwo.g && colorOne.b == colorTwo.b;
	}
}
