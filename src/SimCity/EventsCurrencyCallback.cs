/*
 * Callback that takes an integer currency value and returns an integer result.
 */
using UnityEngine;

namespace SimCity
{
	public delegate int EventsCurrencyCallback(int currencyValue);
}
