/*
 * The host's part: what the Unity player and the game's scenes provide. It registers the Logo and Game
 * scenes with the objects and inspector values the scripts expect, hands in the code assembly that holds
 * the windows' managers, and runs frames until the main window is shown.
 */
using System;
using System.IO;
using UnityEngine;

public static class Host
{
    public const string MainWindow = "ui_win_main";

    public static void RegisterScenes()
    {
        Application.RegisterScene("Logo", BuildLogo);
        Application.RegisterScene("Game", BuildGame);
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    static void BuildLogo()
    {
        GameObject logo = new GameObject("Logo");
        LogoScript script = logo.AddComponent<LogoScript>();
        script.background = Child(logo, "background").AddComponent<UISprite>();
        script.slider = Child(logo, "slider").AddComponent<UISlider>();
        script.alert = Child(logo, "alert");
    }

    static Font NewFont(string name)
    {
        Font font = new Font();
        font.name = name;
        return font;
    }

    static void BuildGame()
    {
        new GameObject("InitCode").AddComponent<InitCode>();
        new GameObject("Init").AddComponent<InitManager>().mainWindow = MainWindow;
        new GameObject("InitBehaviour").AddComponent<InitBehaviour>();
        ScaleManager scale = new GameObject("ScaleManager").AddComponent<ScaleManager>();
        scale.DesignWidth = 1280;
        scale.DesignHeight = 720;
        new GameObject("FontHelper").AddComponent<FontHelper>().fonts = new Font[] { NewFont(FontHelper.Font_ZhHans), NewFont(FontHelper.Font_Blood) };
        GameObject camera = new GameObject("Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<InitCamera>();
        // The UI waits for the update check: InitScene.afterUpdate enables it with the main window's name.
        new GameObject("UI Root").AddComponent<UIController>().enabled = false;
    }

    /// <summary>Puts the code assembly (example/Code) where an update brings it, for ResourceManager.LoadCode.</summary>
    public static void InstallCode()
    {
        string target = Path.Combine(PathManager.instance.DownloadPath, PathManager.instance.codeFile);
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Code.dll"), target, true);
    }

    public static int Main()
    {
        RegisterScenes();
        InstallCode();
        Application.LoadLevel("Logo");
        bool shown = PlayerLoop.RunUntil(() => UIController.instance != null && UIController.instance.uiManager != null, 60f);
        Console.WriteLine(shown ? "started: main window " + UIController.instance.uiManager.name + " is shown" : "the main window was not shown");
        return shown ? 0 : 1;
    }
}
