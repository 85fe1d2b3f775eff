/*
 * Formats integers with comma thousands separators.
 */
using UnityEngine;

public static class StoreUtils
{
	public static string IntToStrWithSeparator(int value)
	{
		string incommingValue = value+"";
		// i is the number of commas: for 1234567, length 7 gives i = 2, so commas go in at index 1
		// and then index 5, giving "1,234,567".
		int i = Mathf.FloorToInt((incommingValue.Length - 1) / 3f);
		for (; i > 0; --i)
			incommingValue = incommingValue.Insert(incommingValue.Length - i * 3, ",");
		return incommingValue;
	}
}
