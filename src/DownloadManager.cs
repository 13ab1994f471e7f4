/*
 * Drives update checks and downloads over HTTP with protobuf messages. RequireResource asks the
 * server which update applies and, when told to, promotes a previously fetched backup package into
 * the download folder. It then fetches and unzips a fresh package and stores the new version
 * numbers in LocalVerison. RequireBackResource runs in the background, waiting for Wi-Fi and no
 * battle, to prefetch the next package into the backup folder. downloadResources fetches extra
 * resource files one at a time, recording finished names in LocalPrefs so a later run skips them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Sent to update/checkDownload and update/checkResource; CreateCheckDownloadReq fills fields 1-3
/// with the installed version and 4-6 with the backup version.
/// </summary>
[ProtoBuf.ProtoContract]
public class CheckDownloadReq
{
    [ProtoBuf.ProtoMember(1, IsRequired = true)]
    public int majorVersion;

    [ProtoBuf.ProtoMember(2, IsRequired = true)]
    public int subVersion;

    [ProtoBuf.ProtoMember(3, IsRequired = true)]
    public int macroVersion;

    // 2版控查询需要传的
	[ProtoBuf.ProtoMember(4, IsRequired = true)]
    public int backMajorVersion;

	[ProtoBuf.ProtoMember(5, IsRequired = true)]
    public int backSubVersion;

	[ProtoBuf.ProtoMember(6, IsRequired = true)]
    public int backMacroVersion;
}

/// <summary>
/// updateType holds one of the update_ constants of DownloadManager, on which RequireResource
/// branches; for the store case url is handed to updateFromStore.
/// </summary>
[ProtoBuf.ProtoContract]
public class CheckDownloadResp
{
	/// UpdateType 0:不用更新， 1:跳转商店更新， 2:强更， 3:使用备份， 4:备份和强更都使用
	[ProtoBuf.ProtoMember(1, IsRequired = true)]
	public int updateType;

	[ProtoBuf.ProtoMember(2, IsRequired = true)]
	public int size; // 包的大小

	[ProtoBuf.ProtoMember(3, IsRequired = true)]
	public int mainVersion;

	[ProtoBuf.ProtoMember(4, IsRequired = true)]
	public int subVersion;

	[ProtoBuf.ProtoMember(5, IsRequired = true)]
	public int macroVersion;

	[ProtoBuf.ProtoMember(6, IsRequired = true)]
	public string url; // 包的url，不一定是全路径
}

/// <summary>
/// Carries the backup package version to update/checkDownloadBack.
/// </summary>
[ProtoBuf.ProtoContract]
public class CheckDownloadBackReq
{
	[ProtoBuf.ProtoMember(1, IsRequired = true)]
	public int majorVersion;

	[ProtoBuf.ProtoMember(2, IsRequired = true)]
	public int subVersion;

	[ProtoBuf.ProtoMember(3, IsRequired = true)]
	public int macroVersion;
}

/// <summary>
/// update true with a non-empty url makes doRequireBackResource download the package at url.
/// </summary>
[ProtoBuf.ProtoContract]
public class CheckDownloadBackResp
{
    [ProtoBuf.ProtoMember(1, IsRequired = true)]
    public bool update;

	[ProtoBuf.ProtoMember(2, IsRequired = true)]
	public int size; // 包的大小

	[ProtoBuf.ProtoMember(3, IsRequired = true)]
	public int majorVersion;

	[ProtoBuf.ProtoMember(4, IsRequired = true)]
	public int subVersion;

	[ProtoBuf.ProtoMember(5, IsRequired = true)]
	public int macroVersion;

	[ProtoBuf.ProtoMember(6, IsRequired = true)]
	public string url; // 包的url，不一定是全路径
}

/// <summary>
/// One extra resource file; fileName is the key appended to the DownloadResource preference once
/// the file is unpacked.
/// </summary>
[ProtoBuf.ProtoContract]
public class DownloadFileItem
{
	[ProtoBuf.ProtoMember(1, IsRequired = true)]
	public string url;

	[ProtoBuf.ProtoMember(2, IsRequired = true)]
	public string fileName;
}

/// <summary>
/// Answer of update/checkResource; downloadResources scales size by the share of files still
/// missing, and fileSize drives per-file progress.
/// </summary>
[ProtoBuf.ProtoContract]
public class CheckResourceResp
{
	[ProtoBuf.ProtoMember(1, IsRequired = true)]
	public int majorVersion;

	[ProtoBuf.ProtoMember(2, IsRequired = true)]
	public int subVersion;

	[ProtoBuf.ProtoMember(3, IsRequired = true)]
	public int macroVersion;

	[ProtoBuf.ProtoMember(4, IsRequired = true)]
	public int size; // 全部文件加起来的大小

	[ProtoBuf.ProtoMember(5, IsRequired = true)]
	public int fileSize; // 单个文件的大小

	[ProtoBuf.ProtoMember(6, IsRequired = true)]
	public int count; // 文件的数量

	[ProtoBuf.ProtoMember(7, IsRequired = true)]
	public List<DownloadFileItem> files; // 文件列表

	/// <summary>
	/// A new instance starts with an empty list rather than null.
	/// </summary>
	public CheckResourceResp()
	{
		files = new List<DownloadFileItem>();
	}
}

/**
 * 对应的模块，是版本更新的模块
 * 服务器路由地址和类：
 *     checkDownload：CheckDownload
 * **/
public class DownloadManager : SingletonBehaviour<DownloadManager>
{
    /// <summary>
    /// Values of CheckDownloadResp.updateType: FromBack promotes the backup only, FromServer
    /// downloads only, and FromMix does both.
    /// </summary>
    public const int update_None = 0;
    public const int update_FromStore = 1;
    public const int update_FromServer = 2;
    public const int update_FromBack = 3;
    public const int update_FromMix = 4;

	/// <summary>
	/// While true, backup prefetching neither starts nor unpacks, and unpacking waits one extra
	/// frame before closing.
	/// </summary>
	bool inBattle;

    protected override void Awake()
    {
        base.Awake();
    }

	// 检测下载信息
	void CheckDownload(CheckDownloadReq req, Action<CheckDownloadResp> onFinished, Action<string> onError)
	{
        // onFinished is invoked without a null check and must be given; onError may be null. The
        // trailing flags go to HttpBehaviour unchanged and differ from CheckDownloadBack only in
        // the third.
        HttpBehaviour.instance.Request<CheckDownloadReq, CheckDownloadResp>("update/checkDownload", req, (error, resp) => {
            if (error == null)
                onFinished.Invoke(resp);
            else
            {
                if (onError != null)
                    onError.Invoke(error);
            }
        }, true, true, true, false, false, false);
	}

	void CheckDownloadBack(CheckDownloadBackReq req, Action<CheckDownloadBackResp> onFinished, Action<string> onError)
	{
        HttpBehaviour.instance.Request<CheckDownloadBackReq, CheckDownloadBackResp>("update/checkDownloadBack", req, (error, resp) => {
            if (error == null)
                onFinished.Invoke(resp);
            else
            {
                if (onError != null)
                    onError.Invoke(error);
            }
        }, true, true, false, false, false, false);
	}

	IEnumerator DoDownLoadFile(string url, Action<byte[]> onFinished, Action<string> onError, Action<float> progress)
	{
		// Polls the request once per frame and reports progress after each wait.
		AbstractWWWAdapter www = SysDelegate.wwwGet (url);
		while (!www.isDone) {
			yield return null;
			if (progress != null)
				progress (www.progress);
		}

		// Success needs no error text and progress within 0.00001 of 1. On any failure a retry
		// prompt restarts the whole download with the same callbacks, so failures go through the
		// prompt and not through onError.
		if (www.isDone && string.IsNullOrEmpty (www.error) && Mathf.Abs(www.progress - 1f) < 0.00001f) 
		{
			onFinished (www.bytes);
		}
		else
		{
			SysDelegate.showWarning (
					SysDelegate.getLocalStr ("networking_cannotConnect"), SysDelegate.getLocalStr ("800"), SysDelegate.getLocalStr ("networking_retry"),
					 delegate {
						DownLoadFile(url, onFinished, onError, progress);
					 }
			, false);
		}
	}

	void DownLoadFile(string url, Action<byte[]> onFinished, Action<string> onError, Action<float> progress)
	{
		StartCoroutine(DoDownLoadFile(url, onFinished, onError, progress));
	}

	public bool InBattle
	{
		set
		{
			inBattle = value;
		}

		get
		{
			return inBattle;
		}
	}

	/// <summary>
	/// Creates each directory level of path below PathManager.root; path must start with root plus
	/// one separator. For example, with root /data and path /data/dl/back, it creates /data/dl and
	/// then /data/dl/back.
	/// </summary>
	void CheckDirectory(string path)
	{
		string rootDir = PathManager.instance.root;
		string file = path.Substring (rootDir.Length + 1);
		file = file.Trim (new char[]{'/'});
		string[] splitDirs = file.Split (new char[]{'/'});
		path = rootDir;
		for (int i = 0; i < splitDirs.Length; ++i) {
			path = path + "/" + splitDirs[i];
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory (path);
			}
		}
	}

	/// <summary>
	/// Empties the folder but keeps the folder itself; a missing folder is ignored.
	/// </summary>
	void DeleteFiles(string path)
	{
		if (!Directory.Exists (path))
			return;
		string[] files = System.IO.Directory.GetFiles (path);
		for (int i = 0; i < files.Length; ++i) {
			System.IO.File.Delete (files[i]);
		}
		string[] dirs = System.IO.Directory.GetDirectories (path);
		for (int i = 0; i < dirs.Length; ++i) {
			System.IO.Directory.Delete (dirs [i], true);
		}
	}

	/// <summary>
	/// Rejects zip entry names that climb out of baseDir. Both paths go through GetFullPath, and
	/// root gets exactly one trailing separator, so a sibling such as /data/dl2 does not match
	/// /data/dl. Entry ../x under /data/dl resolves to /data/x and is rejected.
	/// </summary>
	static bool IsInsideFolder(string baseDir, string entryName)
	{
		string root = Path.GetFullPath (baseDir).TrimEnd ('/', '\\') + Path.DirectorySeparatorChar;
		string full = Path.GetFullPath (baseDir + "/" + entryName);
		return full.StartsWith (root, StringComparison.Ordinal);
	}

	/// <summary>
	/// Returns the text after the last '/', or the whole string when there is none, because index
	/// -1 gives Substring(0).
	/// </summary>
	string CheckFileName(string pathName)
	{
		int index = pathName.LastIndexOf ("/");
		string fileName = pathName.Substring (index + 1);
		return fileName;
	}

	/// <summary>
	/// Unpacks an in-memory zip under path and reports through onFinished whether any entry ends
	/// with PathManager.codeFile. As a coroutine it yields after each 16 KB chunk, so large
	/// packages are spread over many frames.
	/// </summary>
	IEnumerator SaveDownloadStream(byte[] resource, string path, Action<UpdateState, int, int> showDownloadState, Action<bool> onFinished)
	{
		bool hasCode = false;
		CheckDirectory (path);
		// A lock file named resourcePackageLock is created under path and held open for the whole
		// unpack; FileMode.Create truncates any earlier one.
		using (FileStream fs = new FileStream(path + "/" + PathManager.instance.resourcePackageLock, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) {
			MemoryStream ms = new MemoryStream (resource);
			ICSharpCode.SharpZipLib.Zip.ZipFile zipInstance = new ICSharpCode.SharpZipLib.Zip.ZipFile (ms) { Password = "ZIP_PASSWORD_PLACEHOLDER" };
			bool first = true;
			foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry zipEnt in zipInstance) {
				// Only deflated, encrypted, regular file entries are extracted; stored,
				// unencrypted and directory entries are skipped without notice.
				if (zipEnt.CompressionMethod == ICSharpCode.SharpZipLib.Zip.CompressionMethod.Deflated &&
					(zipEnt.IsDirectory == false && zipEnt.IsFile == true) && zipEnt.IsCrypted == true) {

					if (!IsInsideFolder (path, zipEnt.Name))
						continue;

					// The first extracted entry announces the unZip stage, using that entry's size
					// as the total.
					if (first) {
						if (showDownloadState != null)
							showDownloadState (UpdateState.unZip, 0, (int)zipEnt.Size);
						first = false;
					}

					// Creates each parent directory of the entry, the last segment being the file
					// name; for a/b/c.txt it creates path/a and then path/a/b.
					string[] paths = zipEnt.Name.Trim(new char[]{'/'}).Split (new char[]{'/'});
					string fileDir = path;
					for (int i = 0; i < paths.Length - 1; ++i) {
						fileDir = fileDir + "/" + paths [i];
						if (!System.IO.Directory.Exists (fileDir)) {
							DirectoryInfo parentDir = new DirectoryInfo (fileDir);
							parentDir.Create ();
						}
					}
					if (showDownloadState != null)
						showDownloadState (UpdateState.unZip, 0, 0);

					using (Stream entryStream = zipInstance.GetInputStream (zipEnt)) {
						string fileName = path + "/" + zipEnt.Name;
						if (zipEnt.Name.EndsWith ("svn")) {
							Debug.Log ("");
						}
						if (zipEnt.Name.EndsWith (PathManager.instance.codeFile))
							hasCode = true;

						FileStream fsw = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);

						int len = 0;
						byte[] buffer = new byte[16384];
						// Each chunk reports its byte count against the entry size and then waits
						// one frame.
						while ((len = entryStream.Read (buffer, 0, buffer.Length)) > 0) {
							fsw.Write (buffer, 0, len);
							if (showDownloadState != null)
								showDownloadState (UpdateState.unZip, len, (int)zipEnt.Size);
							yield return null;
						}
						entryStream.Flush ();
						entryStream.Close ();
						fsw.Flush ();
						fsw.Close ();
					}

					if (showDownloadState != null)
						showDownloadState (UpdateState.unZip, 0, 0);
				}
			}
			if (InBattle)
				yield return null;
			// With IsStreamOwner set, closing the zip also closes the memory stream beneath it.
			zipInstance.IsStreamOwner = true;
			zipInstance.Close ();
			ms.Close();
			fs.Close ();

		}
		// onFinished runs only after every stream is closed.
		if (onFinished != null)
			onFinished (hasCode);

	}

	// 是否可以在Wifi下载备份
	bool canDownloadBackFile()
	{
		var reach = ReachWrapper.instance;
		// True only when the internet is reachable and the connection is Wi-Fi.
		return reach.IsInternetReachable && reach.IsWiFi;
	}

	IEnumerator saveDownloadBackFile(byte[] resource, Action onFinished)
	{
		// Waits until no battle runs before unpacking into DownloadBackPath; the code flag from
		// the unpack is dropped.
		while (InBattle)
			yield return null;

		StartCoroutine(SaveDownloadStream(resource, PathManager.instance.DownloadBackPath, null, (bool hasCode) => {
			if (onFinished != null)
				onFinished();
		}
		));
	}

	IEnumerator doRequireBackResource()
	{
		// Loops once per frame until finished. Each pass with Wi-Fi and no battle asks the server
		// about the backup version and then waits on done. finished is set when there is nothing
		// to fetch, or after a package is unpacked and its version stored. A request error only
		// sets done, so a later pass asks again.
		bool finished = false;
		while (!finished) {
			yield return null;
			bool done = false;
			if (canDownloadBackFile() && !InBattle) {
				CheckDownloadBackReq req = new CheckDownloadBackReq ();

				req.majorVersion = LocalVerison.instance.BackMainVersion;
				req.subVersion = LocalVerison.instance.BackSubVersion;
				req.macroVersion = LocalVerison.instance.BackMacroVersion;
				CheckDownloadBack (req, (CheckDownloadBackResp resp) => {
					// Wi-Fi and battle state are checked again because they may have changed while
					// the request was out.
					if (resp.update && canDownloadBackFile() && !InBattle && !string.IsNullOrEmpty (resp.url)) {
						
						DownLoadFile (resp.url, delegate(byte[] respFile) {
							StartCoroutine (saveDownloadBackFile (respFile, delegate {
								// The backup version is recorded only after the package is on
								// disk.
								LocalVerison.instance.BackMainVersion = resp.majorVersion;
								LocalVerison.instance.BackSubVersion = resp.subVersion;
								LocalVerison.instance.BackMacroVersion = resp.macroVersion;
								finished = true;
										done = true;
									}));
						}, delegate(string error) {
							done = true;
						}
						, null);
					} else {
						done = true;
						finished = true;
					}
				}, delegate (string error) {
					done = true;
				});
				while (!done) {
					yield return null;
				}
			}
		}
	}

	public void RequireBackResource()
	{
		// Coroutines cannot start on an inactive GameObject, so the call does nothing then.
		if (gameObject.activeSelf)
			StartCoroutine (doRequireBackResource ());
	}

	void ShowAlert(int totalBytes, int majorVersion, int subVersion, int macroVersion, Action<bool> toDownload)
	{
		float size = totalBytes / 1024f / 1024f;
		size = Mathf.RoundToInt (size * 1000) / 1000f;
		string version = majorVersion.ToString () + "." + subVersion.ToString () + "." + macroVersion.ToString ();

		SysDelegate.showAlertView (SysDelegate.getLocalStr ("downloadFromStoreTitle"),
				string.Format (SysDelegate.getLocalStr ("download"), version, size), SysDelegate.getLocalStr ("cancel"), delegate {
					toDownload (false);
				},
				SysDelegate.getLocalStr ("sure"), delegate {
					toDownload (true);
				}, false);
	}

	// 资源更新后，拷贝代码版本更新信息
	bool CopyBackFile(string fileName) // 资源更新后，拷贝代码版本更新信息
	{
		// Copies the backup tree into the download folder, overwriting files, and returns true if
		// any copied file ends with codeFile. An empty fileName starts at the two roots, and
		// recursion passes relative sub-paths such as a, then a/b. A missing source folder returns
		// false.
		bool hasCode = false;
		// 先把异步下载的一些信息放到正常的目录下来
		PathManager pathMgr = PathManager.instance;
		string dlPath = pathMgr.DownloadPath;
		string backPath = pathMgr.DownloadBackPath;

		string srcDir;
		string destDir;
		if (string.IsNullOrEmpty (fileName)) {
			srcDir = backPath;
			destDir = dlPath;
		} else {
			srcDir = backPath + "/" + fileName;
			destDir = dlPath + "/" + fileName;
		}
		if (!Directory.Exists (srcDir))
			return false;
		Directory.CreateDirectory (destDir);
		string[] files = Directory.GetFiles (srcDir);
		for (int i = 0; i < files.Length; ++i) {
			string f = CheckFileName(files [i]);
			if (f.EndsWith(PathManager.instance.codeFile))
				hasCode = true;
			File.Copy (files [i], destDir + "/" + f, true);
		}

		string[] dirs = Directory.GetDirectories (srcDir);
		for (int j = 0; j < dirs.Length; ++j) {
			// Trimming a trailing '/' lets CheckFileName return the last folder name.
			string f = CheckFileName (dirs [j].Trim (new char[]{ '/' }));
			if (string.IsNullOrEmpty (fileName)) {
				hasCode = CopyBackFile (f) ? true : hasCode;
			}
			else {
				hasCode = CopyBackFile (fileName + "/" + f) ? true : hasCode;
			}
		}

		return hasCode;
	}

	public void DeleteBackFile()
	{
		DeleteFiles (PathManager.instance.DownloadBackPath);
	}

	public void DeleteDownloadFile()
	{
		DeleteFiles (PathManager.instance.DownloadPath);
	}

	CheckDownloadReq CreateCheckDownloadReq()
	{
		// Packs the installed version and the backup version, both read from LocalVerison.
		CheckDownloadReq req = new CheckDownloadReq ();
		req.majorVersion = LocalVerison.instance.LocalMainVersion;
		req.subVersion = LocalVerison.instance.LocalSubVersion;
		req.macroVersion = LocalVerison.instance.LocalMacroVersion;

		req.backMajorVersion = LocalVerison.instance.BackMainVersion;
		req.backSubVersion = LocalVerison.instance.BackSubVersion;
		req.backMacroVersion = LocalVerison.instance.BackMacroVersion;
		return req;
	}

	IEnumerator doDownloadResourceFiles(List<DownloadFileItem> files, int fileSize, Action<UpdateState, int, int> showDownloadState,
		Action updateDone, Action<string> updateError)
	{
		// Downloads and unpacks the files strictly one after another: isdowning holds the loop
		// until the previous file's save callback clears it. Each saved file appends its fileName
		// to the comma-separated DownloadResource preference and is written to disk, so an
		// interrupted run can resume. updateDone runs only if all files were saved without error.
		bool isError = false;
		bool isdowning = false;
		int count = 0;
		for (int i = 0; i < files.Count; ++i) {
			while (isdowning && !isError) {
				yield return null;
			}
			if (isError)
				break;
			isdowning = true;
			var file = files [i];
			DownLoadFile (file.url, delegate(byte[] downloadResp) {
					StartCoroutine(SaveDownloadStream(downloadResp, PathManager.instance.DownloadPath, null, delegate(bool hasCode) {
						string hasDownloadResource = LocalPrefs.GetString("DownloadResource");
						if (hasDownloadResource == null)
						{
							hasDownloadResource = file.fileName;
						}
						else
						{
							hasDownloadResource = hasDownloadResource + ","+file.fileName;
						}
						LocalPrefs.SetString("DownloadResource", hasDownloadResource);
						LocalPrefs.SaveToDisk();
						isdowning = false;
						count ++;
					}));
				
			}, delegate(string error) {
				isError = true;
				if (updateError != null)
					updateError(error);
			}, delegate(float progress) {
				// Overall progress assumes every file has fileSize bytes: with fileSize 100 and 4
				// files, index 2 at half progress reports 250 of 400. showDownloadState must not
				// be null here.
				showDownloadState(UpdateState.Update, (int)(fileSize * i + fileSize * progress), fileSize * files.Count);
			});
			if (isError)
				break;
			while (isdowning && !isError) {
				yield return null;
			}
		}
		if (!isError && count == files.Count) {
			updateDone ();
		}
	}

	void downloadResourceFiles(List<DownloadFileItem> files, int fileSize, Action<UpdateState, int, int> showDownloadState,
		Action updateDone, Action<string> updateError)
	{
		StartCoroutine (doDownloadResourceFiles(files, fileSize, showDownloadState, updateDone, updateError));
	}

	public void downloadResources(Action<UpdateState, int, int> showDownloadState, Action updateDone, Action<string> updateError)
	{
		// Once hasDownloadResource is set, the server is not asked again and updateDone runs at
		// once.
		if ( LocalPrefs.GetBool("hasDownloadResource", false) == true)
		{
			updateDone();
		}
		else
		{
			var req = CreateCheckDownloadReq ();
			HttpBehaviour.instance.Request<CheckDownloadReq, CheckResourceResp>("update/checkResource", req, (error, resp) => {
				if (error == null)
				{
					if (resp.files.Count == 0)
					{
						// 没有需要更新的资源
						updateDone();
					}
					else
					{
						int dlCount = resp.files.Count;
						string hasDownloadResource = LocalPrefs.GetString("DownloadResource");
						if (!string.IsNullOrEmpty(hasDownloadResource))
						{
							// 去掉已经下载过的资源
							hasDownloadResource = hasDownloadResource.Trim(new char[]{','});
							string[] hasDownloadResources = hasDownloadResource.Split(new char[]{','});
							// Walks backwards so RemoveAt does not shift entries still to be
							// checked.
							for (int i = resp.files.Count-1; i >= 0; i--)
							{
								bool exist = false;
								for (int j = 0; j < hasDownloadResources.Length; j++)
								{
									if (hasDownloadResources[j] == resp.files[i].fileName)
									{
										exist = true;
										break;
									}
								}
								// 如果已经下载过，从需要下载的列表中清除掉
								if (exist == true )
								{
									resp.files.RemoveAt(i);
								}
							}
						}
						// If no entry was removed, none of these files was recorded as done, so
						// the download and backup folders are emptied before starting.
						if (resp.files.Count == dlCount)
						{
							// 没有下载过资源，清除掉临时文件夹
							DeleteDownloadFile();
							DeleteBackFile();
						}
						// The total is scaled by the share of files still needed: 20,971,520 bytes
						// with 3 of 4 files left gives 15.0 MB.
						float size = resp.size / 1024f / 1024f * resp.files.Count / dlCount;
						size = Mathf.RoundToInt(size * 1000) / 1000f;
						SysDelegate.showWarning(SysDelegate.getLocalStr("Hint"), string.Format(SysDelegate.getLocalStr( "downloadResource"), size), SysDelegate.getLocalStr( "sure"), delegate {
							downloadResourceFiles(resp.files, resp.fileSize, showDownloadState, delegate {
								// Setting the flag makes later calls skip the server check;
								// ResourceManager then reloads before the caller is told.
								LocalPrefs.SetBool("hasDownloadResource", true);
								LocalPrefs.SaveToDisk();
								ResourceManager.instance.Refresh();
								if (updateDone != null)
									updateDone();
							}, updateError);
						}, false);
					}
				}
				else
				{
					if (updateError != null)
						updateError(error);
				}
			}, true, true, true, false, false, false);
		}
	}

	void doDownloadFile(CheckDownloadResp resp, Action<UpdateState, int, int> showDownloadState, 
		Action<bool, bool> updateDone, Action<string> updateError, bool codeUpdated)
	{
		// Downloads resp.url into DownloadPath, then writes resp's version into both the local and
		// the backup slots, so the next backup check starts from the new version. updateDone gets
		// true, and whether code changed in the earlier backup copy or in this package.
		DownLoadFile (resp.url, delegate(byte[] downloadResp) {
			StartCoroutine(SaveDownloadStream(downloadResp, PathManager.instance.DownloadPath, showDownloadState, delegate(bool hasCode) {
				LocalVerison.instance.LocalMainVersion = resp.mainVersion;
				LocalVerison.instance.LocalSubVersion = resp.subVersion;
				LocalVerison.instance.LocalMacroVersion = resp.macroVersion;

				LocalVerison.instance.BackMainVersion = resp.mainVersion;
				LocalVerison.instance.BackSubVersion = resp.subVersion;
				LocalVerison.instance.BackMacroVersion = resp.macroVersion;
				LocalPrefs.SaveToDisk();
				
				updateDone(true, codeUpdated ? true : hasCode);
			}));
		}, delegate(string error) {
			updateError(error);
		}, delegate(float progress) {
			// Progress is reported against resp.size; showDownloadState must not be null.
			showDownloadState(UpdateState.Update, (int)(resp.size * progress), resp.size);
		});
	}

	public void RequireResource(Action<UpdateState, int, int> showDownloadState, Action<string> updateError, Action<bool, bool> updateDone, Action<string> updateFromStore)
	{
		// updateDone's first flag says whether an update was applied and the second whether code
		// files changed; a store update only hands resp.url to updateFromStore.
		showDownloadState (UpdateState.CheckResource, 0, 0);

		var req = CreateCheckDownloadReq ();
		CheckDownload (req, (CheckDownloadResp resp) => {
			if (resp.updateType == update_None)
				updateDone (false, false);
			else if (resp.updateType == update_FromStore) {
				updateFromStore(resp.url);
			}
			else {
				bool codeUpdated = false;
				// Promotion copies the backup tree first, then gives the local version the
				// backup's numbers.
				if (resp.updateType == update_FromBack || resp.updateType == update_FromMix) {
					codeUpdated = CopyBackFile (string.Empty);
					LocalVerison.instance.LocalMainVersion = LocalVerison.instance.BackMainVersion;
					LocalVerison.instance.LocalSubVersion = LocalVerison.instance.BackSubVersion;
					LocalVerison.instance.LocalMacroVersion = LocalVerison.instance.BackMacroVersion;
					LocalPrefs.SaveToDisk ();
				}
                // The backup folder is emptied for every non-store update, after any copy.
                DeleteBackFile();

				if (!string.IsNullOrEmpty (resp.url) && (resp.updateType == update_FromMix || resp.updateType == update_FromServer)) {
					// The download starts without asking on Wi-Fi or below 3,000,000 bytes;
					// otherwise the player must confirm, and a refusal is reported through
					// updateError.
					if (ReachWrapper.instance.IsWiFi || resp.size < 3000000) {
						doDownloadFile(resp, showDownloadState, updateDone, updateError, codeUpdated);
					} else {
						ShowAlert(resp.size, resp.mainVersion, resp.subVersion, resp.macroVersion, delegate(bool download) {
							if (download) {
								doDownloadFile(resp, showDownloadState, updateDone, updateError, codeUpdated);
							} else {
								updateError ("911");
							}
						});
					}
				} else {
					// FromBack, or a server update without a url, finishes here with only the
					// promoted files.
					updateDone (true, codeUpdated);
				}
			}
		}, delegate (string error) {
			updateError (error);
		});
	}
}
