/*
 * Works out whether a market entry is locked and, if not, its current cap and the highest cap it
 * could reach. CalculateCapInfo checks the purchase prerequisite first, then starts both values at
 * 1 and adds each cap bonus.
 */
using UnityEngine;
using System.Linq;

public struct MarketCapAndMax
{
	public int cap;
	public int max;

	public
	MarketCapAndMax( int cap, int max )
	{
		this.cap = cap;
		this.max = max;
	}
}

public static class IProtoMarketInfoExtensions
{
	public static bool IsMarketInfoUnlocked( this IProtoMarketInfo marketInfo )
	{
		// A null marketInfo counts as locked, and a null purchasePreReq counts as unlocked.
		return ( marketInfo != null ) && ( ( marketInfo.purchasePreReq == null ) || marketInfo.purchasePreReq.Met( true ) );
	}

	public static MarketCapType CalculateCapInfo( this IProtoMarketInfo marketInfo, out MarketCapAndMax cam )
	{
		MarketCapType capType = MarketCapType.NoCap;
		// Locked entries return with cap and max left at 0.
		cam = new MarketCapAndMax( 0, 0 );

		if( marketInfo.IsMarketInfoUnlocked() == false )
		{
			capType = MarketCapType.Locked;
		}
		else
		{
			capType = MarketCapType.Capped;

			// base cap of 1
			cam.max = cam.cap = 1;

			if( marketInfo.capPreReqs != null )
			{
				// additional cap from prereqs
				for( int i = 0; i < marketInfo.capPreReqs.Length; i++ )
				{
					ProtoPlusCapPreReq capPreReqPlus = marketInfo.capPreReqs[ i ];

					if( ( capPreReqPlus != null ) && ( capPreReqPlus.plusCapPreReq != null ) )
					{
						// use this cap limiter
						if( capPreReqPlus.plusCapPreReq.Met( true ) )
						{
							cam.cap += capPreReqPlus.plusCapAmount;
						}

						// Max counts every bonus, but cap counts only bonuses whose prerequisites
						// are met. For example, a met bonus of 2 and an unmet bonus of 3 give cap
						// 3 and max 6.
						cam.max += capPreReqPlus.plusCapAmount;
					}
					else
					{
						// A null entry adds nothing to either value.
						Debug.LogError( "Null ProtoPlusCapPreReq in capPreReqs list for marketInfo : " + marketInfo.id + " at index : " + i + " !" );
					}
				}
			}
		}

		return capType;
	}

}
