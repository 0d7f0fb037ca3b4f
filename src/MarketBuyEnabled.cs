/*
 * Awake disables this component, so Start runs only once something enables it. Start then resets
 * the setpiece animation of the attraction named by SVDataScript and disables the component again.
 */
using UnityEngine;

public class MarketBuyEnabled : MonoBehaviour
{
	private void Awake()
	{
		enabled = false;
	}
	
	private void Start()
	{
		SVDataScript instanceSVScript = gameObject.GetComponent<SVDataScript>();
		ProtoData validData = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(instanceSVScript.ProtoInstanceName);

		if (validData is ProtoAttraction)
        {
            ProtoAttraction protoAttraction = validData as ProtoAttraction;
			SetpieceAnimation animScript = new SetpieceAnimation(gameObject, gameObject.transform, protoAttraction.setPieceAnimation, false, true);
			animScript.ResetSetpieceAnimation();
        }

		enabled = false;
	}
}
