/// <summary>
/// Scopes LocalPrefs keys to the current user and, when one is set, the current zone, by adding
/// them as a prefix. For example, user u1, zone z2 and key gold become u1_z2_gold, and with no zone
/// u1_gold. The user name itself is stored under the unprefixed currentUser key. SetCurrentUser or
/// LoadCurrentUser must therefore run before any scoped read or write, or keys begin with an empty
/// name. Changing CurrentZoneName changes the scope of every later call at once. The getters with a
/// default consult HasKey first, which only tests that the prefixed value entry exists; the read
/// itself goes through LocalPrefs' check-code validation.
/// </summary>
public static class LocalPlayerData
{
		private static string currentUserName = string.Empty;
		private static string currentUserKey = "currentUser";
		private static string currentZoneName = string.Empty;
		
		public static string CurrentZoneName {
			get {
					return currentZoneName;
			}
			set {
					currentZoneName = value;
			}
		}

		public static string CurrentUserName {
				get {
						return currentUserName;
				}
		}
		public static void SetCurrentUser (string userName)
		{
				currentUserName = userName;
				LocalPrefs.SetString (currentUserKey, userName);
		}
		public static bool LoadCurrentUser ()
		{
				currentUserName = LocalPrefs.GetString (currentUserKey, string.Empty);
				return !string.IsNullOrEmpty (currentUserName);
		}

		private static string GetKey (string key)
		{
				if (string.IsNullOrEmpty (currentZoneName))
						return string.Format ("{0}_{1}", currentUserName, key);
				return string.Format ("{0}_{1}_{2}", currentUserName, currentZoneName, key);
		}

		public static void SetInt (string key, int value)
		{
				LocalPrefs.SetInt (GetKey (key), value);
		}

		public static void SetFloat (string key, float value)
		{
				LocalPrefs.SetFloat (GetKey (key), value);
		}

		public static void SetBool (string key, bool value)
		{
				LocalPrefs.SetBool (GetKey (key), value);
		}

		public static void SetString (string key, string value)
		{
				LocalPrefs.SetString (GetKey (key), value);
		}

		private static int GetInt (string key)
		{
				return LocalPrefs.GetInt (GetKey (key));
		}
		public static int GetInt (string key, int defVal)
		{
				if (HasKey(key))
						return GetInt (key);
				return defVal;
		}

		private static float GetFloat (string key)
		{
				return LocalPrefs.GetFloat (GetKey (key));
		}
		public static float GetFloat (string key, float defVal)
		{
				if (HasKey(key)) 
						return GetFloat (key);
				return defVal;
		}

		private static bool GetBool (string key)
		{
				return LocalPrefs.GetBool (GetKey (key));
		}
		public static bool GetBool (string key, bool defVal)
		{
				if (HasKey(key))
						return GetBool (key);
				return defVal;
		}

		private static string GetString (string key)
		{
				return LocalPrefs.GetString (GetKey (key));
		}
		public static string GetString (string key, string defVal)
		{
				if (HasKey(key))
						return GetString (key);
				return defVal;
		}

		public static void SetObj<T> (string key, T val)
		{
				LocalPrefs.SetObj<T> (GetKey (key), val);
		}

		public static bool GetObj<T> (string key, out T val)
		{
				return LocalPrefs.GetObj<T> (GetKey (key), out val);
		}

		public static bool HasKey (string key)
		{
				return LocalPrefs.HasKey (GetKey (key));
		}

		public static void DeleteKey (string key)
		{
				LocalPrefs.DeleteKey (GetKey (key));
		}

		public static void SaveToDisk ()
		{
				LocalPrefs.SaveToDisk ();
		}
}
