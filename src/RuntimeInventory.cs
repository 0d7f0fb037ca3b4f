/*
 * A CappedInventory whose restore from blob data does nothing with the saved values.
 */
using UnityEngine;
using System.Collections.Generic;


public class RuntimeInventory : CappedInventory {
	public RuntimeInventory() {}

	public override void RestoreFromBlobData(Dictionary<string, object> membersAndValues) 
	{
	}
}
