/*
 * Wraps PlayerPrefs so every stored value gets two companion entries: an MD5 check code and the
 * index of the key string used to make it. The code hashes the key, the runtime type name, the
 * invariant text of the value, privateKey and one randomly chosen entry of keys. Reads recompute
 * the code and fall back to the default when a companion is missing or does not match.
 */
using System;
using UnityEngine;
using LocalUtils;

public static class LocalPrefs
{
		private const string privateKey = "PRIVATE_KEY_PLACEHOLDER";
		private static readonly string[] keys = new string[]{
		"KEY_PLACEHOLDER_1",
		"KEY_PLACEHOLDER_2",
		"KEY_PLACEHOLDER_3"
	};

		private static void SaveEncrypt<T> (string key, T val)
		{
				string typeName = val.GetType ().Name;
				// Random.value can be exactly 1, giving an index of keys.Length. Min clamps it, so
				// with three keys, 1.0 maps to index 2.
				int keyIndex = Mathf.Min ((int)Mathf.Floor (UnityEngine.Random.value * keys.Length), keys.Length - 1);
				string theKey = keys [keyIndex];

				string checkcode = ComputeCheckcode<T> (key, typeName, val, theKey);

				PlayerPrefs.SetString (key + "_encryption_check", checkcode);
				PlayerPrefs.SetInt (key + "_used_key", keyIndex);
		}

		private static bool CheckEncrypt<T> (string key, T val)
		{
				string typeName = val.GetType ().Name;
				// A missing index reads as 0 and passes this range check; the HasKey test on the
				// check code below catches that case.
				int keyIndex = PlayerPrefs.GetInt (key + "_used_key");
				if (keyIndex < 0 || keyIndex >= keys.Length)
						return false;

				string theKey = keys [keyIndex];

				string checkcode = ComputeCheckcode<T> (key, typeName, val, theKey);

				if (!PlayerPrefs.HasKey (key + "_encryption_check"))
						return false;
				string savedCheckcode = PlayerPrefs.GetString (key + "_encryption_check");
				return savedCheckcode == checkcode;
		}

		private static string ComputeCheckcode<T> (string key, string typeName, T val, string theKey)
		{
				// Invariant culture keeps the text identical on every locale, for example 1.5
				// rather than 1,5 for a float.
				string valueText = Convert.ToString (val, System.Globalization.CultureInfo.InvariantCulture);
				return Utils.Md5 (key + "_" + typeName + "_" + valueText + "_" + privateKey + "_" + theKey);
		}
		public static void SetInt (string key, int value)
		{
				PlayerPrefs.SetInt (key, value);
				SaveEncrypt<int> (key, value);
		}
		public static void SetBool (string key, bool value)
		{
				int i = value ? 1 : 0;
				PlayerPrefs.SetInt (key, i);
				SaveEncrypt<int> (key, i);
		}
		public static void SetFloat (string key, float value)
		{
				PlayerPrefs.SetFloat (key, value);
				// The type name is part of the hash, so a value written as a float (type Single)
				// never passes an Int32 check for the same key.
				SaveEncrypt<float> (key, value);
		}
		public static void SetString (string key, string value)
		{
				PlayerPrefs.SetString (key, value);
				SaveEncrypt<string> (key, value);
		}

		public static int GetInt (string key)
		{
				return GetInt (key, 0);
		}
		public static bool GetBool (string key)
		{
				return GetBool (key, false);
		}
		public static float GetFloat (string key)
		{
				return GetFloat (key, 0f);
		}
		public static string GetString (string key)
		{
				return GetString (key, string.Empty);
		}

		public static int GetInt (string key, int defaultValue)
		{
				// PlayerPrefs returns 0 for an absent key. With no check code, the method then
				// returns defaultValue.
				int ret = PlayerPrefs.GetInt (key);
				if (!CheckEncrypt<int> (key, ret))
						return defaultValue;
				return ret;
		}
		public static bool GetBool (string key, bool defaultValue)
		{
				int i = PlayerPrefs.GetInt (key);
				if (!CheckEncrypt<int> (key, i))
						return defaultValue;
				return i == 1;
		}
		public static float GetFloat (string key, float defaultValue)
		{
				float ret = PlayerPrefs.GetFloat (key);
				if (!CheckEncrypt<float> (key, ret))
						return defaultValue;
				return ret;
		}
		public static string GetString (string key, string defaultValue)
		{
				string ret = PlayerPrefs.GetString (key);
				if (!CheckEncrypt<string> (key, ret))
						return defaultValue;
				return ret;
		}

		public static void SetObj<T> (string key, T value)
		{
				string str = Utils.ToJson (value);
				PlayerPrefs.SetString (key, str);
				SaveEncrypt<string> (key, str);
		}

		public static bool GetObj<T> (string key, out T val)
		{
				string str = PlayerPrefs.GetString (key);
				if (!CheckEncrypt<string> (key, str)) {
						val = default(T);
						return false;
				}
				val = Utils.FromJson<T> (str);
				return true;
		}

		public static bool HasKey (string key)
		{
				return PlayerPrefs.HasKey (key);
		}

		public static void DeleteKey (string key)
		{
				// All three entries are deleted together, so a later write starts without a stale
				// check code or index.
				PlayerPrefs.DeleteKey (key);
				PlayerPrefs.DeleteKey (key + "_encryption_check");
				PlayerPrefs.DeleteKey (key + "_used_key");
		}

		public static void SaveToDisk ()
		{
				PlayerPrefs.Save ();
		}

}
