/*
 * Activates only the aspiration container whose object name matches the given name, deactivating
 * the rest and skipping null entries.
 */
using UnityEngine;

public class GatewayAspirationDisplay : MonoBehaviour {

	[SerializeField]
	protected GameObject[] _aspirationContainers;
	
	public void ShowAspirationContainer(string containerName) {
		foreach(GameObject container in _aspirationContainers) {
			if(container != null) {
				container.SetActive( (containerName == container.name) );
			}
		}
	}

}
