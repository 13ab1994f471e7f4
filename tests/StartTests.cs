/*
 * Checks what the shared game start leaves behind: the Game level is loaded, and the current UI
 * manager is mainUIManager, resolved from the Code assembly. It also checks that the server is
 * connected, the local version reads 1.0.1 and the notice config has been downloaded.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("game")]
public class StartTests
{
    [Fact]
    public void StartGoesFromLogoThroughUpdateToMainWindow()
    {
        Assert.True(GameFixture.Started);
        Assert.Equal("Game", Application.loadedLevelName);
        Assert.Equal("mainUIManager", UIController.instance.uiManager.GetType().Name);
        Assert.Equal("Code", CodeHelper.instance.GetType("mainUIManager").Assembly.GetName().Name);
        Assert.True(HttpBehaviour.instance.IsServerConnect);
        LocalVerison version = LocalVerison.instance;
        Assert.Equal("1.0.1", new Version(version.LocalMainVersion, version.LocalSubVersion, version.LocalMacroVersion).ToString());
        Assert.True(File.Exists(Path.Combine(PathManager.instance.DownloadPath, "Config/notice.txt")));
    }
}
