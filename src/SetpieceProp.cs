/*
 * Destroys a prop together with an optional extra object, either at once or, for a positive delay,
 * after that many seconds through a coroutine on this component.
 */
using System.Collections;
using UnityEngine;

public class SetpieceProp : MonoBehaviour
{
	[SerializeField]private float _destroyAfterTime;
	[SerializeField]private GameObject _additionalGameObjectToDestroy;

	public void DestroyProp()
	{
		if(_destroyAfterTime > 0)
		{
			StartCoroutine(DestroyAfterDelay(_destroyAfterTime));
		}
		else
		{
			DestroyAll();
		}
	}

	private IEnumerator DestroyAfterDelay(float timeInSeconds)
	{
		yield return new WaitForSeconds(timeInSeconds);

		DestroyAll();
	}

	private void DestroyAll()
	{
		if(_additionalGameObjectToDestroy != null)
		{
			Destroy(_additionalGameObjectToDestroy);
		}

		Destroy(gameObject);
	}
}
