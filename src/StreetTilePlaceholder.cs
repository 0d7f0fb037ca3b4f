using UnityEngine;


/// <summary>
/// Street tile placeholder.  This script allows us to add a street tile to the 
/// WorldCellManager manually, rather than waiting for the main game object to
/// initialize itself, during which time the side lengths aren't know.
/// 
/// When this placeholder is added, it gets the StreetTile start-up logic run, 
/// and destroys itself once it's registered there.
/// </summary>
public class StreetTilePlaceholder : MonoBehaviour
{
	[SerializeField] protected StreetTile _streetTile;

	/// <summary>
	/// The segment is hidden right away, so the placeholder shows no mesh of its own.
	/// </summary>
	private void Awake()
	{ 
		_streetTile.Start();
		_streetTile.HideSegment();
		// Disabled so Unity does not call the tile's own Start coroutine.
		_streetTile.enabled = false;
	}

	private void Start()
	{ 
		// Registered in Start, after Awake has hidden and disabled the tile.
		WorldCellManager.Instance.AddPlaceholderStreetTile(_streetTile);
	}
}
