/*
 * Hashes a string by summing its character codes, so character order is ignored.
 */
using UnityEngine;

public static class StringExt
{
	public static int GetContentHashCode(this string s)
	{
		int hash = 0;
		for (int i = s.Length - 1; i >= 0; i--)
		{
			hash += s[i];
		}
		return hash;
	}
}
