/*
 * At Start, looks up each listed name in PickDisplayManager, spawns a copy of that data's pick
 * under this transform, and adds the data to the PickDisplay on the same object. Nothing happens
 * without a manager, list or PickDisplay. Names with no data or no pick are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickDataToLoad : MonoBehaviour {
	[SerializeField] protected List<string> _pickDataToLoad;

	private void Start() {
		var pdm = PickDisplayManager.Instance;
		var pd = GetComponent<PickDisplay>();
		if (pdm != null && _pickDataToLoad != null && pd != null) {
			for (int i = 0; i < _pickDataToLoad.Count; ++i) {
				var dataName = _pickDataToLoad[i];
				var pickData = pdm.GetPickDataByName(dataName);
				if (pickData != null && pickData.pick != null) {
					// This overwrites the pick on the object the manager returned, not on a copy
					// made here.
					pickData.pick = SVGuitarPickManager.Instance.SpawnCustomPick(transform, 10f, null, pickData.pick.gameObject, true);
					pd.AddPickData(pickData);
				}
			}
		}
	}
}
