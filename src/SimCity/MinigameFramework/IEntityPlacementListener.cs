/*
 * Listener notified when a placed entity is selected or deselected.
 */
using UnityEngine;

namespace SimCity.MinigameFramework {
	public interface IEntityPlacementListener {
		void OnSelect();
		void OnDeselect();
	}
}
