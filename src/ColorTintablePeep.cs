/*
 * At Start, tints this object with a random peep palette from the library and adds a BlobShadow.
 */
using UnityEngine;

[RequireComponent(typeof(ColorTintingComponent))]
public class ColorTintablePeep : MonoBehaviour
{
	private void Start()
	{
		ColorTintingComponent component = GetComponent<ColorTintingComponent>();
		component.UpdateColor(ColorTintPaletteLibrary.Instance.GetRandomPeepPalette());
		base.gameObject.AddComponent<BlobShadow>();
	}
}
