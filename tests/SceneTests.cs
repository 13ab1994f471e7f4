/*
 * Drives scene-level behaviour in the booted game: session expiry sending the UI back to the start
 * window, camera and screen scaling, the logo's layout, the scene soldier animator, CodeHelper's
 * type lookup, and InitManager's update and clear steps. These tests change shared state such as
 * the screen size, serverURL, the zone name and files in the download folder, and they put it back
 * before they end.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("game")]
public class SceneTests
{
    [Fact]
    public void SessionExpiryClearsStatusRereadsServerAndGoesBackToStart()
    {
        GameServer.Server restarted = Game.StartServer(null); // knows no session
        string url = HttpBehaviour.instance.serverURL;
        // A zone is set so the test can check that expiry clears it.
        LocalPlayerData.CurrentZoneName = "zone1";
        try
        {
            HttpBehaviour.instance.serverURL = "http://localhost:" + restarted.Port + "/game/";
            HttpBehaviour.instance.Request<CheckDownloadBackReq, CheckDownloadBackResp>("update/checkDownloadBack",
                new CheckDownloadBackReq(), (e, r) => { });
            // Frames run until the start window is current and no window is open.
            Game.Run(() => UIController.instance.uiManager.name == "ui_win_start" && !UIController.instance.IsShowingWindow);
        }
        finally
        {
            restarted.Stop();
        }
        Assert.Equal("startUIManager", UIController.instance.uiManager.GetType().Name);
        Assert.False(SysDelegate.isLoadShow());
        Assert.Equal(string.Empty, LocalPlayerData.CurrentZoneName);
        // The fixture wrote its server's port into config.json, so rereading the server address
        // gives back the URL from before the test.
        Assert.Equal(url, HttpBehaviour.instance.serverURL);

        bool back = false;
        // Returns to the main window so the following tests start there, and waits for the
        // completion callback.
        UIController.instance.ResetMain(Host.MainWindow, false, () => back = true);
        Game.Run(() => back);
        Assert.Equal(Host.MainWindow, UIController.instance.uiManager.name);
    }

    [Fact]
    public void SceneHelpersApplyTheirSettings()
    {
        Camera camera = Object.FindObjectOfType<Camera>();
        // The orthographic size is half the screen height, which gives one world unit per pixel.
        Assert.Equal(Screen.height / 2, camera.orthographicSize);
        Assert.Equal(TransparencySortMode.Orthographic, camera.transparencySortMode);

        int width = Screen.width, height = Screen.height;
        Screen.width = 1200;
        Screen.height = 1920;
        ScaleManager.instance.Init();
        // For a 1200x1920 screen, the expected values equal 1920/1280 = 1.5 and 1200/720 ≈ 1.667,
        // and Scale equals the smaller of the two.
        Assert.Equal(1.5f, ScaleManager.instance.XRate, 3);
        Assert.Equal(1200f / 720f, ScaleManager.instance.YRate, 3);
        Assert.Equal(1.5f, ScaleManager.instance.Scale, 3);

        Screen.width = 1920;
        Screen.height = 1080;
        GameObject logo = new GameObject("Logo");
        // The logo object stays inactive until its fields are set, because its start-up code runs
        // on SetActive(true).
        logo.SetActive(false);
        LogoScript script = logo.AddComponent<LogoScript>();
        script.background = new GameObject("background").AddComponent<UISprite>();
        script.slider = new GameObject("slider").AddComponent<UISlider>();
        script.alert = new GameObject("alert");
        script.background.transform.parent = script.slider.transform.parent = script.alert.transform.parent = logo.transform;
        logo.SetActive(true);
        // For 1920x1080 the logo scale 1.6875 equals 1080/640. The background is scaled so that,
        // multiplied by the logo scale, it gives 2, which equals 1920/960.
        Assert.Equal(1.6875f, logo.transform.localScale.x, 4);
        Assert.Equal(2f / 1.6875f, script.background.transform.localScale.x, 4);
        Assert.False(script.slider.gameObject.activeSelf);
        Assert.False(script.alert.activeSelf);
        Object.DestroyImmediate(logo);
        // The screen size is put back and ScaleManager is re-initialised, so later code sees the
        // original rates.
        Screen.width = width;
        Screen.height = height;
        ScaleManager.instance.Init();

        GameObject soldiers = new GameObject("soldiers");
        // hero1_body and guard_a match the records' modName values; npc matches no record and must
        // stay still.
        Animation hero = Animated(soldiers, "hero1_body", "idle", "win");
        Animation guard = Animated(soldiers, "guard_a", "stand", "cheer");
        Animation other = Animated(soldiers, "npc", "idle", "win");
        // AniSpeed halves the hero's clip speeds, as asserted below.
        hero.gameObject.AddComponent<AniSpeed>();
        soldiers.AddComponent<SceneSoldierAni>().ssList = new List<SceneSoldierAniRec> {
            new SceneSoldierAniRec { modName = "hero1", idleAniName = "idle", winAniName = "win", minIdleSec = 0.2f, maxIdleSec = 0.3f },
            new SceneSoldierAniRec { modName = "guard", idleAniName = "stand", winAniName = "cheer", minIdleSec = 0.5f, maxIdleSec = 0.6f } };
        // One frame lets the new components run their start-up code.
        Game.Frames(1);
        float t = Time.time;
        Assert.Equal(0.5f, hero["idle"].speed);
        Assert.Equal(0.5f, hero["win"].speed);
        Assert.True(hero.IsPlaying("idle") && guard.IsPlaying("stand"));
        Assert.Equal(WrapMode.Loop, hero["idle"].wrapMode);
        // Win starts after each record's idle interval: 0.2–0.3 s for the hero and 0.5–0.6 s for
        // the guard, checked with 0.1 s of margin. Both return to idle after the 0.1 s win clip.
        Game.Run(() => hero.IsPlaying("win"));
        Assert.InRange(Time.time - t, 0.2f, 0.4f);
        Game.Run(() => guard.IsPlaying("cheer"));
        Assert.InRange(Time.time - t, 0.5f, 0.7f);
        Game.Run(() => hero.IsPlaying("idle") && guard.IsPlaying("stand"));
        Assert.False(other.IsPlaying("idle") || other.IsPlaying("win"));
        Object.Destroy(soldiers);
    }

    static Animation Animated(GameObject parent, string name, string idle, string win)
    {
        Animation animation = new GameObject(name).AddComponent<Animation>();
        animation.transform.parent = parent.transform;
        // Both clips last 0.1 s, which keeps the win phase short.
        animation.AddClip(new AnimationClip { length = 0.1f }, idle);
        animation.AddClip(new AnimationClip { length = 0.1f }, win);
        return animation;
    }

    [Fact]
    public void CodeHelperFindsTypesInTheCodeAssemblyThenInThisOne()
    {
        // Types are looked up in the Code assembly first. "initscene" still finds InitScene in
        // this assembly, so this lookup ignores case.
        System.Type main = CodeHelper.instance.GetType("mainUIManager");
        Assert.Equal("Code", main.Assembly.GetName().Name);
        Assert.Equal(typeof(InitScene), CodeHelper.instance.GetType("initscene"));
        Assert.Null(CodeHelper.instance.GetType("NoSuchUIManager"));

        // The code assembly is installed again, and after Refresh the type object is a different
        // one. The installed code file is deleted from the download folder at the end.
        Host.InstallCode();
        CodeHelper.instance.Refresh();
        Assert.NotSame(main, CodeHelper.instance.GetType("mainUIManager"));
        File.Delete(Path.Combine(PathManager.instance.DownloadPath, PathManager.instance.codeFile));
    }

    [Fact]
    public void InitManagerRunsInitScenesStepsAfterAnUpdateAndOnClear()
    {
        string file = Path.Combine(PathManager.instance.DownloadPath, "Language/zh-Hans.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "Hint = Updated hint\n");
        // A language file in the download folder overrides the installed text once afterUpdate and
        // two frames have run. After deleting it, both managers are refreshed so the installed
        // text is back.
        InitManager.instance.afterUpdate(true, false);
        Game.Frames(2);
        Assert.Equal("Updated hint", Localization.instance.Get("Hint"));
        File.Delete(file);
        ResourceManager.instance.Refresh();
        Localization.instance.Refresh();

        LocalPlayerData.CurrentZoneName = "zone2";
        // ClearStatus clears the current zone name.
        InitManager.instance.ClearStatus();
        Assert.Equal(string.Empty, LocalPlayerData.CurrentZoneName);
    }
}
