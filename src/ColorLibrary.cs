/*
 * Picks a display color for a drop rate from serialized range-and-color pairs, checked in array
 * order. The first pair whose inclusive range holds the rate wins. When the array is empty or no
 * range matches, it logs an error and returns black.
 */
using UnityEngine;

public class ColorLibrary : MonoBehaviour {
	[System.Serializable]
	protected class FloatRange {
		public float minimum;
		public float maximum;
		
		/// <summary>
		/// Both ends are inclusive, so with ranges 0–1 and 1–2 a rate of exactly 1 takes the color
		/// of whichever pair comes first.
		/// </summary>
		public bool Contains (float number){
			return number >= minimum && number <= maximum;
		}
	}

	[System.Serializable]
	protected class ColorDropRatePair {
		public FloatRange dropRateRange;
		public Color color;
	}

	[SerializeField]
	protected ColorDropRatePair[] _dropRateColors;
	
	public static ColorLibrary Instance {
		get {
			return SVSingleton<ColorLibrary>.Get ();
		}
	}


	public static Color GetColorByDropRate(float dropRate){
		if(Instance._dropRateColors == null || Instance._dropRateColors.Length == 0){
			Debug.LogError("Cannot return color for drop rate, colors array is null or empty.");
			return GetSafeTextColor();
		}
		for(int i = 0; i < Instance._dropRateColors.Length; i++){
			if(Instance._dropRateColors[i].dropRateRange.Contains(dropRate)){
				return Instance._dropRateColors[i].color;
			}
		}
		Debug.LogError("Cannot return color for drop rate, no corresponding color in colors array.");
		return GetSafeTextColor();
	}

	public static Color GetSafeTextColor(){
		return Color.black;
	}
}
