/*
 * Reports the current language as the fixed zh-Hans code and derives the China and Taiwan flags
 * and a LanguageCode from that string.
 */
using UnityEngine;

public static class LocalLanguageWrapper
{
	private const int BUF_SIZE = 32;

	public static string CurrentLanguageCodeStr
	{
		get
		{
			return FontHelper.Font_ZhHans;
		}
	}

	/// <summary>
	/// zh-Hans or zh-*
	/// </summary>
	public static bool IsChina
	{
		get
		{
			return CurrentLanguageCodeStr == "zh-Hans";
		}
	}

	/// <summary>
	/// zh-Hant
	/// </summary>
	public static bool IsTaiwan
	{
		get
		{
			return CurrentLanguageCodeStr == "zh-Hant";
		}
	}

	public static LanguageCode CurrentLanguageCode
	{
		get
		{
			// With the current string this yields LanguageCode.hans; any string other than the two
			// Chinese codes maps to unknown.
			string str = CurrentLanguageCodeStr;
			if(str == "zh-Hans")
				return LanguageCode.hans;

			if(str == "zh-Hant")
				return LanguageCode.hant;

			return LanguageCode.unknown;
		}
	}
}
