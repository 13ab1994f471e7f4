/*
 * Checks the quality system, lightmap binding, font lookup and the device bridges in the booted
 * game. QualityManager keeps its level, flags and detection state in private statics, which the
 * tests read and write through reflection so they can put them back. Shader keywords, lightmaps,
 * the engine quality level and LocalPrefs are global and shared with later tests, so each test
 * restores what it changed in a finally block. The detection test drives DetectOnUpdate in real
 * time and uses the sleep length to control the measured frame rate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using com.DrasaVan.Reachability;
using com.DrasaVan.xqPush;
using UnityEngine;
using Xunit;

[Collection("game")]
public class QualityTests
{
    /// <summary>
    /// Selects QualityManager's non-public static members. A wrong name makes GetField return null,
    /// and the following call then throws.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

    static object Field(string name) { return typeof(QualityManager).GetField(name, Private).GetValue(null); }

    static void SetField(string name, object value) { typeof(QualityManager).GetField(name, Private).SetValue(null, value); }

    // Loads the level's flags as the detection does (also to put them back).
    static void Reload(int level) { typeof(QualityManager).GetMethod("ReloadQualityVars", Private).Invoke(null, new object[] { level }); }

    [Fact]
    public void QualityLevelFromDeviceFlagsFromMatrixAndShaderStateSet()
    {
        // No saved level: the stand-in device (fill rate 4000 on 1280x720) gets maxGraphicLevel, whose row is all 1.
        Assert.Equal(2, QualityManager.GLevel);
        // At the top level every effect flag is on and lightmaps are kept.
        Assert.True(QualityManager.HitFx && QualityManager.SoulFx && QualityManager.StarFx && QualityManager.WeaponFx
            && QualityManager.HudText && QualityManager.WaterFx && QualityManager.FogFx && QualityManager.ActorShadow
            && QualityManager.ActorRenderQueue && QualityManager.FullQiFx && !QualityManager.NoLightmap);
        // Each shader feature has an on and an off keyword, and exactly one keyword of each pair
        // must be enabled.
        foreach (string k in new[] { "FOG_ON", "LM_ON", "OVEREXPOSE_OFF", "SHOWMODE_OFF", "HIGHLIGHT_OFF" })
            Assert.True(Shader.IsKeywordEnabled(k), k);
        foreach (string k in new[] { "FOG_OFF", "LM_OFF", "OVEREXPOSE_ON", "SHOWMODE_ON", "HIGHLIGHT_ON" })
            Assert.False(Shader.IsKeywordEnabled(k), k);
        Assert.Equal(1f, Shader.GetGlobalFloat("_Intensity"));
        Assert.Equal(1f, Shader.GetGlobalFloat("_Expose"));
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.Equal(30, Application.targetFrameRate);

        InitBehaviour ib = InitBehaviour.instance;
        try
        {
            // Each InitBehaviour setter applies its effect at once. Setting ShowMode to false
            // leaves engine level 1, and setting it to true gives level 3 with SHOWMODE_ON.
            ib.ShowMode = false;
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            ib.ShowMode = true;
            Assert.Equal(3, QualitySettings.GetQualityLevel());
            Assert.True(Shader.IsKeywordEnabled("SHOWMODE_ON") && !Shader.IsKeywordEnabled("SHOWMODE_OFF"));
            ib.Overexpose = true;
            ib.Highlight = true;
            ib.LightmapOn = false;
            Assert.True(Shader.IsKeywordEnabled("OVEREXPOSE_ON") && !Shader.IsKeywordEnabled("OVEREXPOSE_OFF"));
            Assert.True(Shader.IsKeywordEnabled("HIGHLIGHT_ON") && !Shader.IsKeywordEnabled("HIGHLIGHT_OFF"));
            Assert.True(Shader.IsKeywordEnabled("LM_OFF") && !Shader.IsKeywordEnabled("LM_ON"));
            // ExposeFactor is written straight to the global _Expose float.
            ib.ExposeFactor = 2f;
            Assert.Equal(2f, Shader.GetGlobalFloat("_Expose"));
        }
        finally
        {
            // Every setter the test touched is put back to the value seen at the start.
            // SetShowQuality is then called, as the detection test's cleanup also does.
            ib.ShowMode = false;
            ib.Overexpose = false;
            ib.Highlight = false;
            ib.LightmapOn = true;
            ib.ExposeFactor = 1f;
            QualityManager.SetShowQuality();
        }
    }

    [Fact]
    public void DetectionStepsDownWhileFpsAtOrBelowTargetThenKeepsAndSaves()
    {
        try
        {
            QualityManager.DetectOnUpdate();
            QualityManager.ClearDetectState(); // nothing detected yet: starts over, saves nothing
            // -1 is returned only when the key is absent, so this shows nothing was saved.
            Assert.Equal(-1, LocalPrefs.GetInt("QualityLevel", -1));

            // config: waitSec 3, countSec 5, targetFPS 25; about 16 FPS steps down after wait + count
            Stopwatch sw = Stopwatch.StartNew();
            // A 60 ms sleep gives about 16 calls per second, below the target of 25, so the level
            // drops. The 20 s bound stops the loop if it never drops.
            while (QualityManager.GLevel == 2 && sw.Elapsed.TotalSeconds < 20)
            {
                QualityManager.DetectOnUpdate();
                Thread.Sleep(60);
            }
            Assert.Equal(1, QualityManager.GLevel);
            // The drop must wait for the 3 s wait plus the 5 s count, that is 8 s, less a small
            // margin.
            Assert.True(sw.Elapsed.TotalSeconds > 7.9, "stepped down after " + sw.Elapsed);
            // The level-1 row turns off stars, water and actor render queue but keeps fog and
            // lightmaps, and it sets engine quality 0.
            Assert.False(QualityManager.StarFx || QualityManager.WaterFx || QualityManager.ActorRenderQueue);
            Assert.True(QualityManager.FogFx && !QualityManager.NoLightmap);
            Assert.Equal(0, QualitySettings.GetQualityLevel());

            // the wait starts again; above the target the level is kept
            sw.Restart();
            // A 2 ms sleep keeps the rate far above 25. Running for 9.5 s, longer than the 8 s
            // wait plus count, lets a full measurement finish, and the level is kept.
            while (sw.Elapsed.TotalSeconds < 9.5)
            {
                QualityManager.DetectOnUpdate();
                Thread.Sleep(2);
            }
            Assert.Equal(1, QualityManager.GLevel);
            // Clearing after a finished detection keeps the level and saves it under QualityLevel.
            QualityManager.ClearDetectState();
            Assert.Equal(1, QualityManager.GLevel);
            Assert.Equal(1, LocalPrefs.GetInt("QualityLevel", -1));
            // Further detect-and-clear rounds leave the saved level in place.
            for (int i = 0; i < 3; i++)
            {
                QualityManager.DetectOnUpdate();
                QualityManager.ClearDetectState();
            }
            Assert.Equal(1, QualityManager.GLevel);
        }
        finally
        {
            // Restores the default level, a fresh detector, detection state 0 and zeroed counters.
            // The state's enum type is only reachable through the field, so Enum.ToObject builds
            // the value. The default level's flags are then reloaded and the saved key is deleted,
            // so later code sees no saved level.
            int def = (int)Field("defGLevel");
            SetField("gLevel", def);
            SetField("fps", new PausableFPSDetector());
            SetField("detectState", Enum.ToObject(typeof(QualityManager).GetField("detectState", Private).FieldType, 0));
            SetField("detectedBattleCnt", 0);
            SetField("detectedSumGLevel", 0);
            Reload(def);
            QualityManager.SetShowQuality();
            LocalPrefs.DeleteKey("QualityLevel");
        }
    }

    [Fact]
    public void LightmapsBoundFromCacheOrClearedAndInfosSavedAndReadBack()
    {
        // Loads the day texture into its own cache group, which ClearGroup releases in the finally
        // block.
        ObjectCache cache = ObjectCache.instance;
        cache.CacheAssets(false, "lmtest", null, null, "lm_day_scene_city");
        UnityEngine.Object tex = cache.SharedObject("lm_day_scene_city");
        // The engine's lightmap array is saved here and restored at the end.
        LightmapData[] saved = LightmapSettings.lightmaps;
        GameObject scene = new GameObject("scene_city");
        GameObject other = new GameObject("scene_b");
        try
        {
            Assert.IsType<Texture2D>(tex);
            // The object named scene_city binds the cached lm_day_scene_city texture as the far
            // map of a single lightmap.
            LightmapWrapper.Bind(scene, LightmapTime.Day);
            Assert.Same(tex, LightmapSettings.lightmaps.Single().lightmapFar);
            // With LightmapTime.None one entry remains, but it has no far map.
            LightmapWrapper.Bind(scene, LightmapTime.None);
            Assert.Null(LightmapSettings.lightmaps.Single().lightmapFar);
            // A name ending in _lm2 yields two lightmap entries.
            scene.name = "scene_city_lm2";
            LightmapWrapper.Bind(scene, LightmapTime.Day);
            Assert.Equal(2, LightmapSettings.lightmaps.Length);
            // The list overload binds one entry for each name, and an empty list gives an empty
            // array rather than null.
            LightmapWrapper.Bind(new List<string> { "lm_day_scene_city" });
            Assert.Same(tex, LightmapSettings.lightmaps.Single().lightmapFar);
            LightmapWrapper.Bind(new List<string>());
            Assert.Empty(LightmapSettings.lightmaps);
            // Clear sets the array to null.
            LightmapWrapper.Clear();
            Assert.Null(LightmapSettings.lightmaps);
            // Level 0's flags turn lightmaps off, so binding leaves the array null. Reload only
            // loads flags, so the current level is reloaded afterwards.
            Reload(0); // a level without lightmaps
            LightmapWrapper.Bind(new List<string> { "lm_day_scene_city" });
            Assert.Null(LightmapSettings.lightmaps);
            Reload(QualityManager.GLevel);

            // SaveLightmapInfo stores, under the root's name, each renderer's path from the root,
            // its lightmap index and its tiling offset. Saving a second root keeps the first
            // root's entry.
            scene.name = "scene_city";
            GameObject house = new GameObject("House");
            house.transform.parent = scene.transform;
            GameObject roof = new GameObject("Roof");
            roof.transform.parent = house.transform;
            MeshRenderer r = roof.AddComponent<MeshRenderer>();
            r.lightmapIndex = 1;
            r.lightmapTilingOffset = new Vector4(0.5f, 0.25f, 0.125f, 2f);
            new GameObject("Tree").transform.parent = other.transform;
            // This renderer keeps default lightmap values; only its path is checked.
            other.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>();
            LightmapWrapper.SaveLightmapInfo(other);
            LightmapWrapper.SaveLightmapInfo(scene);
            LightmapInfos infos = ResourceManager.instance.LoadLightmapInfos();
            LightmapInfo info = infos.dict["scene_city"].Single();
            Assert.Equal("House/Roof", info.nameFromRoot);
            Assert.Equal(1, info.index);
            Assert.Equal(new[] { 0.5f, 0.25f, 0.125f, 2f }, new[] { info.scaleOffsetX, info.scaleOffsetY, info.scaleOffsetZ, info.scaleOffsetW });
            Assert.Equal("Tree", infos.dict["scene_b"].Single().nameFromRoot);
        }
        finally
        {
            Reload(QualityManager.GLevel);
            LightmapSettings.lightmaps = saved;
            cache.ClearGroup("lmtest", false);
            UnityEngine.Object.Destroy(scene);
            UnityEngine.Object.Destroy(other);
            // The saved infos go to this file, which is deleted so later tests start without it.
            File.Delete("Assets/LocalResource.bundle/Config/lmInfo.lm");
        }
    }

    [Fact]
    public void FontFoundByNameAndRebuildBroadcastsMessage1()
    {
        // Lookup is by exact name: "Blood" with a capital letter finds nothing.
        Font blood = FontHelper.instance.ActiveFont(FontHelper.Font_Blood);
        Assert.Equal("blood", blood.name);
        Assert.Equal("zh-Hans", FontHelper.instance.ActiveFont(FontHelper.Font_ZhHans).name);
        Assert.Null(FontHelper.instance.ActiveFont("Blood"));
        int got = 0;
        Action<object> handler = o => got++;
        // The font's texture rebuild is expected to broadcast message 1.
        MsgCenterT<int>.instance.Subscribe(1, handler);
        try
        {
            // A fresh Guid makes sure the characters are not yet in the font texture, so a rebuild
            // happens, and exactly one message follows.
            blood.RequestCharactersInTexture("\u9f8d" + Guid.NewGuid());
            Assert.Equal(1, got);
        }
        finally
        {
            MsgCenterT<int>.instance.Unsubscribe(1, handler);
        }
    }

    [Fact]
    public void DeviceBridgesAnswerReachabilityRegisterPushAndReadInstalledFiles()
    {
        GameObject root = ReachWrapper.instance.gameObject;
        // DestroyImmediate removes the old component at once, so the added component is the only
        // one on the object.
        UnityEngine.Object.DestroyImmediate(ReachWrapper.instance);
        ReachWrapper reach = root.AddComponent<ReachWrapper>(); // read in the frame it is added
        string saved = ReachHelper.Override, account = XqPushHelper.account;
        try
        {
            // Override forces the reported network type: mobile, wifi and none each set a distinct
            // combination of the three properties.
            ReachHelper.Override = "mobile";
            Assert.True(reach.IsInternetReachable && reach.IsMobile && !reach.IsWiFi);
            ReachHelper.Override = "wifi";
            Assert.True(reach.IsInternetReachable && !reach.IsMobile && reach.IsWiFi);
            ReachHelper.Override = "none";
            Assert.False(reach.IsInternetReachable || reach.IsMobile || reach.IsWiFi);

            // The push helper sends its callbacks to the object that holds the wrapper.
            Assert.Equal(XqPushWrapper.instance.gameObject.name, XqPushHelper.receiver);
            // The wrapper's calls are passed on to the helper, and each new tag is appended to the
            // end.
            XqPushWrapper.instance.registerAccount("player42");
            XqPushWrapper.instance.registerTag("zone7");
            Assert.Equal("player42", XqPushHelper.account);
            Assert.Equal("zone7", XqPushHelper.tags.Last());
        }
        finally
        {
            // Puts back the override, the account and the added tag for later tests.
            ReachHelper.Override = saved;
            XqPushHelper.account = account;
            XqPushHelper.tags.Remove("zone7");
        }
        // Paths are relative to Application.dataPath, which the fixture points at its copied
        // Assets folder.
        string config = "LocalResource.bundle/Config/config.json";
        Assert.True(AndroidFileReader.FileExist(config));
        Assert.False(AndroidFileReader.FileExist("LocalResource.bundle/Config/none.json"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(Application.dataPath, config)), AndroidFileReader.ReadFile(config));
    }
}
