/*
 * Exposes an inspector-assigned Material array and has no behaviour of its own.
 */
using UnityEngine;

public class CustomMaterials : MonoBehaviour
{
	public Material[] materials;
}
