/*
 * Names the folders and files the resource code works with: root is the player's writable folder
 * (Application.persistentDataPath), downloaded packages are unzipped into DownloadPath and
 * background packages into DownloadBackPath below it. The installed resources sit in
 * installedDir under Application.dataPath.
 */
using UnityEngine;

public class PathManager : SingletonScriptable<PathManager>
{
    public string resourcePackageLock = "package.lock";
    public string codeFile = "code.bytes";
    public string installedDir = "LocalResource.bundle";

    public string root
    {
        get { return Application.persistentDataPath; }
    }

    public string DownloadPath
    {
        get { return root + "/Download"; }
    }

    public string DownloadBackPath
    {
        get { return root + "/DownloadBack"; }
    }

    protected override void OnDestroy()
    {
    }
}
