/*
 * Names the tile street_entry, then runs the base StreetTile initialisation.
 */
using UnityEngine;

public class EntryStreetTile : StreetTile
{
		public override void Init( )
		{
				gameObject.name = "street_entry";
				base.Init( );
		}

}
