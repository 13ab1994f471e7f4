/*
 * Version is a three-part number compared in order of its parts. When the LocalVerison singleton
 * is created, it compares the installed resource version with the one saved in LocalPrefs. A newer
 * install is reported, clears the download markers, is saved, and triggers deletion of downloaded
 * files. A second saved copy, the Back version, is then raised to the local version when it lags
 * behind, which deletes the back file. Both copies use global keys, not per-player ones.
 */
using UnityEngine;
using System;

public class Version
{
	public int mainVersion;
	public int subVersion;
	public int macroVersion;

	public Version (int mainVersion, int subVersion, int macroVersion)
	{
		this.mainVersion = mainVersion;
		this.subVersion = subVersion;
		this.macroVersion = macroVersion;
	}

	public bool isGreaterThan (Version version)
	{
		// Example: 1.2.0 beats 1.1.9 because the main parts tie and the sub part is larger. Equal
		// versions return false, so an unchanged install does nothing.
		return (this.mainVersion > version.mainVersion ||
		(this.mainVersion == version.mainVersion && this.subVersion > version.subVersion) ||
		(this.mainVersion == version.mainVersion && this.subVersion == version.subVersion && this.macroVersion > version.macroVersion));
	}

	public void copyFrom (Version version)
	{
		this.mainVersion    = version.mainVersion;
		this.subVersion     = version.subVersion;
		this.macroVersion   = version.macroVersion;
	}

	public override string ToString ()
	{
		return string.Format ("{0}.{1}.{2}", mainVersion, subVersion, macroVersion);
	}

}
public class LocalVerison : SingletonScriptable<LocalVerison>
{
		private Version current;

		/// <summary>
		/// Removing all six keys makes the next AfterCreate read 0.0.0, so any installed version
		/// counts as newer.
		/// </summary>
		public static void DelLocalVersion ()
		{
				LocalPrefs.DeleteKey ("mainVersion");
				LocalPrefs.DeleteKey ("subVersion");
				LocalPrefs.DeleteKey ("macroVersion");

				LocalPrefs.DeleteKey ("BackMainVersion");
				LocalPrefs.DeleteKey ("BackSubVersion");
				LocalPrefs.DeleteKey ("BackMacroVersion");
		}

		protected override void AfterCreate ()
		{
				current = ResourceManager.instance.installVersion ();

				// Values that are absent or fail their check code read as 0.
				Version version = new Version (this.LocalMainVersion, this.LocalSubVersion, this.LocalMacroVersion);
				if (current.isGreaterThan (version)) {
						if (SysDelegate.ReportInstall != null) {
								SysDelegate.ReportInstall ();
						}
						version.copyFrom (current);
						LocalPrefs.SetBool ("hasDownloadResource", false);
						LocalPrefs.SetString ("DownloadResource", string.Empty);

						LocalMainVersion = version.mainVersion;
						LocalSubVersion = version.subVersion;
						LocalMacroVersion = version.macroVersion;
						// The new markers and version are flushed to disk before the download
						// files are deleted.
						PlayerPrefs.Save ();

						DownloadManager.instance.DeleteDownloadFile (); 

				}

				Version versionBack = new Version (this.BackMainVersion, this.BackSubVersion, this.BackMacroVersion);
				// At this point version is the newer of the saved and installed versions. Example:
				// saved 1.0.0, back 1.0.0 and install 1.1.0 update both copies and delete both
				// file sets.
				if (version.isGreaterThan (versionBack)) {
						versionBack.copyFrom (version);
						BackMainVersion = version.mainVersion;
						BackSubVersion = version.subVersion;
						BackMacroVersion = versionBack.macroVersion;
						PlayerPrefs.Save ();

						DownloadManager.instance.DeleteBackFile ();
				}
		}
		
		protected  override void OnDestroy ()
		{
		}
		
		public int LocalMainVersion {
				get {
						return LocalPrefs.GetInt ("mainVersion");
				}
				set {
						LocalPrefs.SetInt ("mainVersion", value);
				}
		}
		
		public int LocalSubVersion {
				get {
						return LocalPrefs.GetInt ("subVersion");
				}
				set {
						LocalPrefs.SetInt ("subVersion", value);
				}
		}
		
		public int LocalMacroVersion {
				get {
						return LocalPrefs.GetInt ("macroVersion");
				}
				set {
						LocalPrefs.SetInt ("macroVersion", value);
				}
		}
		public int BackMainVersion {
				get {
						return LocalPrefs.GetInt ("BackMainVersion");
				}
				set {
						LocalPrefs.SetInt ("BackMainVersion", value);
				}
		}
		
		public int BackSubVersion {
				get {
						return LocalPrefs.GetInt ("BackSubVersion");
				}
				set {
						LocalPrefs.SetInt ("BackSubVersion", value);
				}
		}
		
		public int BackMacroVersion {
				get {
						return LocalPrefs.GetInt ("BackMacroVersion");
				}
				set {
						LocalPrefs.SetInt ("BackMacroVersion", value);
				}
		}
}
