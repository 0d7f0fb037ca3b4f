/*
 * On Awake, logs an error if the shared proto database is missing or empty, and clears the shared
 * instance when destroyed.
 */
using UnityEngine;

public class GameProtoDatabaseLoader : MonoBehaviour
{
	public void Awake()
	{
		ProtoDatabase protoDB = SVProtoDatabase.instance.protoDB;
		if (protoDB == null || protoDB.datas == null || protoDB.datas.Count == 0)
		{
			Debug.LogError("Proto Database Load Failure");
		}
	}

	private void OnDestroy()
	{
		SVProtoDatabase.instance = null;
	}
}
