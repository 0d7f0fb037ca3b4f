/*
 * Loads one palette asset from Resources and indexes its named ColorPalette entries into a
 * name-to-colors dictionary. The Instance getter rebuilds that dictionary whenever its entry count
 * differs from the serialized list. Lookups by name and random peep palettes read only from the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorTintPaletteLibrary : ScriptableObject
{
	private const string _kInstancePath = "Assets/Resources/AssetFiles/ColorTintPaletteLibrary.asset";

	private static ColorTintPaletteLibrary _instance;

	[SerializeField]
	protected List<ColorPalette> _colorPalettes;

	[SerializeField]
	protected string[] _peepPaletteNames;

	private Dictionary<string, Color32[]> _paletteLibrary;

	public static ColorTintPaletteLibrary Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = SVAssetManager.Load<ColorTintPaletteLibrary>("AssetFiles/ColorTintPaletteLibrary");
			}
			// With duplicate palette names the dictionary stays smaller than the list, so this
			// resync runs on every access.
			if (_instance != null && (_instance._paletteLibrary == null || _instance._paletteLibrary.Count != _instance._colorPalettes.Count))
			{
				_instance.SavePalettesToDictionary();
			}
			return _instance;
		}
	}

	private static void RaiseOnPaletteChanged(string paletteName)
	{
	}

	public void SavePalettesToDictionary()
	{
		if (_paletteLibrary == null)
		{
			_paletteLibrary = new Dictionary<string, Color32[]>();
		}
		for (int i = 0; i < _colorPalettes.Count; i++)
		{
			if (string.IsNullOrEmpty(_colorPalettes[i].name))
			{
				UnityEngine.Debug.LogError("Palette of index " + i + " is not named!");
			}
			else if (_paletteLibrary.ContainsKey(_colorPalettes[i].name))
			{
				// An existing name is overwritten only when its colors differ. Entries dropped
				// from the list are never removed from the dictionary here.
				if (!ColorPalette.PaletteColorsAreEqual(_paletteLibrary[_colorPalettes[i].name], _colorPalettes[i].palette))
				{
					_paletteLibrary[_colorPalettes[i].name] = _colorPalettes[i].palette;
					RaiseOnPaletteChanged(_colorPalettes[i].name);
				}
			}
			else
			{
				_paletteLibrary.Add(_colorPalettes[i].name, _colorPalettes[i].palette);
				RaiseOnPaletteChanged(_colorPalettes[i].name);
			}
		}
	}

	public Color32[] GetPaletteByName(string paletteName)
	{
		Color32[] result = null;
		// An unknown name logs an error and returns null.
		if (_paletteLibrary.ContainsKey(paletteName))
		{
			result = _paletteLibrary[paletteName];
		}
		else
		{
			UnityEngine.Debug.LogError("No palette with name '" + paletteName + "' found in ColorTintPaletteLibrary!");
		}
		return result;
	}

	public Color32[] GetRandomPeepPalette()
	{
		// Range with int arguments excludes the upper bound, so the index stays inside
		// _peepPaletteNames.
		int index = UnityEngine.Random.Range(0, _peepPaletteNames.Length);
		return GetPaletteByName(_peepPaletteNames[index]);
	}
}
