/*
 * Tests DownloadManager's version update, resource download and background download against local
 * stub servers, plus LocalVerison's startup version checks. xUnit builds a new instance for each
 * test, so the field initializers and constructor snapshot the download and back folders, the six
 * version numbers, the resource markers and the SysDelegate hooks, and Dispose puts all of them
 * back and reconnects to the fixture server if a test switched servers. Require and
 * DownloadResources turn the outcome callbacks into one result string and pump the player loop
 * until it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.DrasaVan.Reachability;
using UnityEngine;
using Xunit;

[Collection("game")]
public class DownloadTests : IDisposable
{
    static PathManager Paths { get { return PathManager.instance; } }
    /// <summary>
    /// A unique temp folder per instance, so snapshots of different tests never mix.
    /// </summary>
    readonly string saved = Path.Combine(Path.GetTempPath(), "dl-saved-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Field initializers run before the constructor body and before the test, so these hold the
    /// state from before any change.
    /// </summary>
    readonly int[] versions = Versions();
    readonly bool hasResource = LocalPrefs.GetBool("hasDownloadResource", false);
    readonly string resources = LocalPrefs.GetString("DownloadResource");
    readonly SysDelegate.ShowAlertView alert = SysDelegate.showAlertView;
    readonly Func<string, AbstractWWWAdapter> wwwGet = SysDelegate.wwwGet;
    readonly Action report = SysDelegate.ReportInstall;

    public DownloadTests()
    {
        Game.CopyDir(Paths.DownloadPath, saved + "/dl");
        // The back folder may not exist; Restore then leaves it empty.
        if (Directory.Exists(Paths.DownloadBackPath))
            Game.CopyDir(Paths.DownloadBackPath, saved + "/back");
    }

    public void Dispose()
    {
        SetVersions(versions);
        LocalPrefs.SetBool("hasDownloadResource", hasResource);
        LocalPrefs.SetString("DownloadResource", resources);
        LocalPrefs.SaveToDisk();
        SysDelegate.showAlertView = alert;
        SysDelegate.wwwGet = wwwGet;
        SysDelegate.ReportInstall = report;
        ReachHelper.Override = null;
        DownloadManager.instance.InBattle = false;
        Restore(Paths.DownloadPath, saved + "/dl");
        Restore(Paths.DownloadBackPath, saved + "/back");
        // Reconnects only when a test pointed HttpBehaviour at another server.
        if (HttpBehaviour.instance.serverURL != "http://localhost:" + GameFixture.Server.Port + "/game/")
            Game.Connect(GameFixture.Server);
    }

    /// <summary>
    /// The target is wiped and recreated empty, then the snapshot is copied in if one was taken, so
    /// the folder exists afterwards either way.
    /// </summary>
    static void Restore(string dir, string from)
    {
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        Directory.CreateDirectory(dir);
        if (Directory.Exists(from))
            Game.CopyDir(from, dir);
    }

    /// <summary>
    /// Order is local main, sub, macro, then back main, sub, macro; SetVersions uses the same
    /// order, so {1, 0, 1, 1, 0, 1} means local 1.0.1 and back 1.0.1.
    /// </summary>
    static int[] Versions()
    {
        LocalVerison v = LocalVerison.instance;
        return new[] { v.LocalMainVersion, v.LocalSubVersion, v.LocalMacroVersion, v.BackMainVersion, v.BackSubVersion, v.BackMacroVersion };
    }

    static void SetVersions(params int[] p)
    {
        LocalVerison v = LocalVerison.instance;
        v.LocalMainVersion = p[0]; v.LocalSubVersion = p[1]; v.LocalMacroVersion = p[2];
        v.BackMainVersion = p[3]; v.BackSubVersion = p[4]; v.BackMacroVersion = p[5];
    }

    static string Require()
    {
        string result = null;
        // Progress is ignored; the result is "done <updated> <flag>", "error <code>" or "store
        // <url>", depending on which callback fires first.
        DownloadManager.instance.RequireResource((s, d, t) => { }, e => result = "error " + e,
            (updated, code) => result = "done " + updated + " " + code, url => result = "store " + url);
        Game.Run(() => result != null);
        return result;
    }

    static List<string> RecordGets()
    {
        var urls = new List<string>();
        // The current getter is wrapped, not replaced, so downloads still happen; only file names
        // are recorded, and Dispose restores the saved getter.
        Func<string, AbstractWWWAdapter> get = SysDelegate.wwwGet;
        SysDelegate.wwwGet = url => { urls.Add(Path.GetFileName(url)); return get(url); };
        return urls;
    }

    static string DownloadResources()
    {
        string result = null;
        DownloadManager.instance.downloadResources((s, d, t) => { }, () => result = "done", e => result = "error " + e);
        Game.Run(() => result != null);
        return result;
    }

    static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    [Fact]
    public void VersionUpdateDownloadsAndUnzipsThePackageAndSavesVersions()
    {
        // Local and back both at 1.0.0, so the server's 1.0.1 package is fetched and unpacked into
        // the download folder with its notice, and both versions move to 1.0.1.
        SetVersions(1, 0, 0, 1, 0, 0);
        string notice = Paths.DownloadPath + "/Config/notice.txt";
        File.Delete(notice);
        Assert.Equal("done True False", Require());
        Assert.Equal("Notice of version 1.0.1: resources updated.", File.ReadAllText(notice).Trim());
        Assert.Equal(new[] { 1, 0, 1, 1, 0, 1 }, Versions());
    }

    [Fact]
    public void VersionUpdateFollowsTheServersUpdateType()
    {
        // With the versions already current the update reports that nothing changed.
        Assert.Equal("done False False", Require());

        // Back at 1.0.1 ahead of local 1.0.0, with files in the back folder including the code
        // file: they are moved into the download folder instead of being fetched, both flags come
        // back True and the back folder is left empty.
        SetVersions(1, 0, 0, 1, 0, 1);
        Write(Paths.DownloadBackPath + "/Extra/back.txt", "back");
        Write(Paths.DownloadBackPath + "/" + Paths.codeFile, "code");
        Assert.Equal("done True True", Require());
        Assert.Equal("back", File.ReadAllText(Paths.DownloadPath + "/Extra/back.txt"));
        Assert.Equal(new[] { 1, 0, 1, 1, 0, 1 }, Versions());
        Assert.Empty(Directory.GetFileSystemEntries(Paths.DownloadBackPath));

        // A server announcing store version 2.0.0 makes Require answer with the store URL instead
        // of downloading.
        GameServer.Server store = Game.StartServer(j => j["store"]["version"] = "2.0.0");
        try
        {
            Assert.Null(Game.Connect(store));
            Assert.Equal("store http://localhost:18080/store", Require());
        }
        finally
        {
            store.Stop();
        }
    }

    [Fact]
    public void LargeUpdateOnMobileDataAsksFirstAndACancelAnswers911()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-server-big-" + Guid.NewGuid().ToString("N"));
        Game.CopyDir(Game.RepoPath("stubs/GameServer/data"), dir);
        // Three million bytes seeded with 1 are added to the main package, making the update large
        // and the same on every run.
        byte[] big = new byte[3000000];
        new System.Random(1).NextBytes(big);
        File.WriteAllBytes(dir + "/packages/main/Config/big.bin", big);
        GameServer.Server server = new GameServer.Server(dir);
        server.Start(0);
        try
        {
            Assert.Null(Game.Connect(server));
            SetVersions(1, 0, 0, 1, 0, 0);
            // On mobile data the large update first shows an alert; this hook reads its text and
            // cancels at once, which ends in error 911 with versions and files untouched.
            ReachHelper.Override = "mobile";
            string asked = null;
            SysDelegate.showAlertView = (title, content, cancel, onCancel, sure, onSure, fx) => { asked = content; onCancel(); };
            Assert.Equal("error 911", Require());
            Assert.Contains("1.0.1", asked);
            Assert.Equal(new[] { 1, 0, 0, 1, 0, 0 }, Versions());
            Assert.False(File.Exists(Paths.DownloadPath + "/Config/big.bin"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void ResourceDownloadFetchesEachListedFileMarksDoneAndRefreshes()
    {
        // Clearing both markers makes every listed resource package download.
        LocalPrefs.SetBool("hasDownloadResource", false);
        LocalPrefs.SetString("DownloadResource", string.Empty);
        List<string> urls = RecordGets();
        var config = ResourceManager.instance.LoadConfig();
        Assert.Equal("done", DownloadResources());
        Assert.Equal(new[] { "res1.zip", "res2.zip" }, urls);
        Assert.Equal("Resource file 1.", File.ReadAllText(Paths.DownloadPath + "/Config/resource1.txt").Trim());
        Assert.Equal("Resource file 2.", File.ReadAllText(Paths.DownloadPath + "/Config/resource2.txt").Trim());
        Assert.False(File.Exists(Paths.DownloadPath + "/Config/notice.txt"));
        // DownloadResource is a comma-joined list of fetched names; the flag is set and a new
        // config object shows the cache was refreshed.
        Assert.Equal(new[] { "res1", "res2" }, LocalPrefs.GetString("DownloadResource").Split(',', StringSplitOptions.RemoveEmptyEntries));
        Assert.True(LocalPrefs.GetBool("hasDownloadResource", false));
        Assert.NotSame(config, ResourceManager.instance.LoadConfig());
    }

    [Fact]
    public void ResourceDownloadSkipsWhatIsAlreadyDownloaded()
    {
        List<string> urls = RecordGets();
        string result = null;
        LocalPrefs.SetBool("hasDownloadResource", true);
        // With hasDownloadResource already true, the done callback runs before downloadResources
        // returns, without pumping and with null progress and error callbacks.
        DownloadManager.instance.downloadResources(null, () => result = "done", null);
        Assert.Equal("done", result);

        LocalPrefs.SetBool("hasDownloadResource", false);
        // res1 is listed as done, so only res2.zip is fetched and its name is appended to the
        // list.
        LocalPrefs.SetString("DownloadResource", "res1");
        Assert.Equal("done", DownloadResources());
        Assert.Equal(new[] { "res2.zip" }, urls);
        Assert.False(File.Exists(Paths.DownloadPath + "/Config/resource1.txt"));
        Assert.True(File.Exists(Paths.DownloadPath + "/Config/resource2.txt"));
        Assert.True(File.Exists(Paths.DownloadPath + "/Config/notice.txt"));
        Assert.Equal("res1,res2", LocalPrefs.GetString("DownloadResource"));
    }

    [Fact]
    public void BackgroundPackageOnWifiIsSavedToBackPathAndRaisesBackVersions()
    {
        // On wifi the background package goes to the back folder, and only the back version rises
        // to 1.0.2.
        ReachHelper.Override = "wifi";
        DownloadManager.instance.RequireBackResource();
        Game.Run(() => LocalVerison.instance.BackMacroVersion == 2);
        Assert.Equal("Notice of version 1.0.2: downloaded in the background.", File.ReadAllText(Paths.DownloadBackPath + "/Config/notice.txt").Trim());
        Assert.Equal(new[] { 1, 0, 1, 1, 0, 2 }, Versions());
    }

    [Fact]
    public void BackgroundPackageWaitsForWifiAndTheEndOfBattle()
    {
        ReachHelper.Override = "mobile";
        DownloadManager.instance.RequireBackResource();
        // On mobile data nothing arrives within one second; on wifi during battle still nothing;
        // it completes only after InBattle is cleared.
        Assert.False(PlayerLoop.RunUntil(() => LocalVerison.instance.BackMacroVersion == 2, 1f));
        ReachHelper.Override = "wifi";
        DownloadManager.instance.InBattle = true;
        Assert.False(PlayerLoop.RunUntil(() => LocalVerison.instance.BackMacroVersion == 2, 1f));
        DownloadManager.instance.InBattle = false;
        Game.Run(() => LocalVerison.instance.BackMacroVersion == 2);
    }

    [Fact]
    public void NewerInstalledVersionResetsMarkersAndDeletesDownloads()
    {
        // Saved versions 0.9.9 are older than the installed 1.0.0; after the instance is
        // destroyed, the next access yields versions reset to 1.0.0, one install report, cleared
        // resource markers and empty download folders.
        SetVersions(0, 9, 9, 0, 9, 9);
        LocalPrefs.SetBool("hasDownloadResource", true);
        LocalPrefs.SetString("DownloadResource", "res1");
        Write(Paths.DownloadBackPath + "/old.txt", "old");
        int reported = 0;
        SysDelegate.ReportInstall = () => reported++;
        UnityEngine.Object.DestroyImmediate(LocalVerison.instance);
        Assert.Equal(new[] { 1, 0, 0, 1, 0, 0 }, Versions());
        Assert.Equal(1, reported);
        Assert.False(LocalPrefs.GetBool("hasDownloadResource", true));
        Assert.Equal(string.Empty, LocalPrefs.GetString("DownloadResource", "unset"));
        Assert.Empty(Directory.GetFileSystemEntries(Paths.DownloadPath));
        Assert.Empty(Directory.GetFileSystemEntries(Paths.DownloadBackPath));
    }

    [Fact]
    public void SavedVersionAheadOfInstallKeepsDownloadsButRaisesALaggingBackVersion()
    {
        // Local 1.0.1 is ahead of the install, so downloads and markers stay and nothing is
        // reported; the lagging back version is raised to match local and the back folder's old
        // file is gone.
        SetVersions(1, 0, 1, 1, 0, 0);
        LocalPrefs.SetBool("hasDownloadResource", true);
        Write(Paths.DownloadBackPath + "/old.txt", "old");
        int reported = 0;
        SysDelegate.ReportInstall = () => reported++;
        UnityEngine.Object.DestroyImmediate(LocalVerison.instance);
        Assert.Equal(new[] { 1, 0, 1, 1, 0, 1 }, Versions());
        Assert.Equal(0, reported);
        Assert.True(LocalPrefs.GetBool("hasDownloadResource", false));
        Assert.True(File.Exists(Paths.DownloadPath + "/Config/notice.txt"));
        Assert.False(File.Exists(Paths.DownloadBackPath + "/old.txt"));
    }

    [Fact]
    public void VersionOrderingComparesMainThenSubThenMacro()
    {
        // Main is compared first, then sub, then macro, so 1.0.5 is not above 1.1.0, and equal
        // versions are not greater.
        Assert.True(new Version(1, 2, 0).isGreaterThan(new Version(1, 1, 9)));
        Assert.True(new Version(2, 0, 0).isGreaterThan(new Version(1, 9, 9)));
        Assert.True(new Version(1, 0, 2).isGreaterThan(new Version(1, 0, 1)));
        Assert.False(new Version(1, 0, 5).isGreaterThan(new Version(1, 1, 0)));
        Assert.False(new Version(1, 9, 9).isGreaterThan(new Version(2, 0, 0)));
        Assert.False(new Version(1, 0, 1).isGreaterThan(new Version(1, 0, 1)));
    }
}
