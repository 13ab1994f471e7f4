/*
 * Checks the local storage, table, language, config and asset-cache layers through the shared game
 * fixture. LocalPlayerData is tested for scoping keys by user and zone on top of LocalPrefs, whose
 * check entries must reject values written straight through PlayerPrefs. ResTable lookups go both
 * directly and through ResTableFullNameWrapper, and ByteReader's line and key-value rules are
 * covered. WithDownloaded places a file in the download folder for one check and afterwards puts
 * the folder back and calls Refresh, so later tests read the installed data again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other, which these tests need
/// because they share singletons, PlayerPrefs and the download folder.
/// </summary>
[Collection("game")]
public class DataTests
{
    /// <summary>
    /// Joins with a forward slash, so relPath is written with forward slashes too, as in
    /// "ResTable/resRoot.res".
    /// </summary>
    static string Downloaded(string relPath)
    {
        return PathManager.instance.DownloadPath + "/" + relPath;
    }

    // Writes a downloaded file over the installed one, refreshes, runs check, then removes it and refreshes again.
    static void WithDownloaded(string relPath, byte[] bytes, Action check)
    {
        string path = Downloaded(relPath);
        // A file already in the download folder is kept in memory so the finally block can write
        // it back instead of deleting it.
        byte[] old = File.Exists(path) ? File.ReadAllBytes(path) : null;
        // Creates nested folders such as ResTable or Config, which a fresh download folder may
        // lack.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
        try
        {
            // Writing the file does not by itself change what is loaded: the checks read the old
            // values first and call Refresh themselves before expecting the new ones.
            check();
        }
        finally
        {
            if (old != null)
                File.WriteAllBytes(path, old);
            else
                File.Delete(path);
            // Refreshing after the restore drops anything cached from the test file; the
            // assertions after WithDownloaded returns depend on it.
            ResourceManager.instance.Refresh();
        }
    }

    [Fact]
    public void PlayerDataRoundTripsScopedByUserAndZone()
    {
        // Current user and zone are global, so they are captured here and put back in the finally
        // block.
        string user = LocalPlayerData.CurrentUserName, zone = LocalPlayerData.CurrentZoneName;
        // SetCurrentUser in the finally block writes the "currentUser" key, so the key is deleted
        // again if it was absent before the test.
        bool hadUser = LocalPrefs.HasKey("currentUser");
        try
        {
            LocalPlayerData.SetCurrentUser("dtUser");
            LocalPlayerData.CurrentZoneName = "z1";
            // Stored keys are prefixed with user and zone: "gold" for user "dtUser" in zone "z1"
            // is the LocalPrefs key "dtUser_z1_gold", as checked below.
            LocalPlayerData.SetInt("gold", 7);
            LocalPlayerData.SetFloat("rate", 1.5f);
            LocalPlayerData.SetBool("on", true);
            LocalPlayerData.SetString("name", "名字");
            LocalPlayerData.SetObj("list", new List<int> { 1, 2 });
            Assert.Equal(7, LocalPlayerData.GetInt("gold", -1));
            Assert.Equal(1.5f, LocalPlayerData.GetFloat("rate", 0f));
            Assert.True(LocalPlayerData.GetBool("on", false));
            Assert.Equal("名字", LocalPlayerData.GetString("name", null));
            List<int> list;
            Assert.True(LocalPlayerData.GetObj("list", out list));
            Assert.Equal(new[] { 1, 2 }, list);
            Assert.Equal(7, LocalPrefs.GetInt("dtUser_z1_gold"));

            LocalPlayerData.CurrentZoneName = "z2";
            // Zone "z2" maps to "dtUser_z2_gold", which was never written, so the caller's default
            // -1 comes back.
            Assert.Equal(-1, LocalPlayerData.GetInt("gold", -1));
            LocalPlayerData.CurrentZoneName = string.Empty;
            // With an empty zone the zone segment and its underscore are left out, giving
            // "dtUser_gold" rather than "dtUser__gold".
            LocalPlayerData.SetInt("gold", 3);
            Assert.Equal(3, LocalPrefs.GetInt("dtUser_gold"));
            LocalPlayerData.CurrentZoneName = "z1";
            Assert.Equal(7, LocalPlayerData.GetInt("gold", -1));

            // a tampered entry exists, so the caller's default is skipped and LocalPrefs' default (0) answers
            PlayerPrefs.SetInt("dtUser_z1_gold", 999);
            Assert.Equal(0, LocalPlayerData.GetInt("gold", -1));
            // After DeleteKey no entry remains, so the caller's default is used again instead of
            // LocalPrefs' 0.
            LocalPlayerData.DeleteKey("gold");
            Assert.Equal(-1, LocalPlayerData.GetInt("gold", -1));

            // LoadCurrentUser reads back the name saved by SetCurrentUser and reports true; once
            // the raw value is replaced through PlayerPrefs it reports false and resets the
            // current name to empty.
            Assert.True(LocalPlayerData.LoadCurrentUser());
            Assert.Equal("dtUser", LocalPlayerData.CurrentUserName);
            PlayerPrefs.SetString("currentUser", "intruder");
            Assert.False(LocalPlayerData.LoadCurrentUser());
            Assert.Equal(string.Empty, LocalPlayerData.CurrentUserName);
        }
        finally
        {
            LocalPlayerData.SetCurrentUser(user);
            if (!hadUser)
                LocalPrefs.DeleteKey("currentUser");
            LocalPlayerData.CurrentZoneName = zone;
        }
    }

    [Fact]
    public void LocalPrefsCheckCodeRejectsTampering()
    {
        // Each LocalPrefs value has two companion entries, "_encryption_check" and "_used_key";
        // changing the value, the check string or the key index through PlayerPrefs makes GetInt
        // return the caller's default.
        LocalPrefs.SetInt("dt_i", 5);
        Assert.Equal(5, LocalPrefs.GetInt("dt_i", -1));
        PlayerPrefs.SetInt("dt_i", 6);
        Assert.Equal(-1, LocalPrefs.GetInt("dt_i", -1));

        LocalPrefs.SetInt("dt_i", 5);
        PlayerPrefs.SetString("dt_i_encryption_check", "0");
        Assert.Equal(-1, LocalPrefs.GetInt("dt_i", -1));

        LocalPrefs.SetInt("dt_i", 5);
        // Moves the key index to another value in 0..2 via (k + 1) % 3, so even a different
        // in-range index fails; the 3 written next is outside that range and fails as well.
        PlayerPrefs.SetInt("dt_i_used_key", (PlayerPrefs.GetInt("dt_i_used_key") + 1) % 3);
        Assert.Equal(-1, LocalPrefs.GetInt("dt_i", -1));
        PlayerPrefs.SetInt("dt_i_used_key", 3);
        Assert.Equal(-1, LocalPrefs.GetInt("dt_i", -1));

        LocalPrefs.DeleteKey("dt_i");
        // DeleteKey removes the value and both companion entries, so a later read falls back to
        // the default 8.
        Assert.False(PlayerPrefs.HasKey("dt_i") || PlayerPrefs.HasKey("dt_i_encryption_check") || PlayerPrefs.HasKey("dt_i_used_key"));
        Assert.Equal(8, LocalPrefs.GetInt("dt_i", 8));
        // A value written only through PlayerPrefs has no check entries and is read as missing.
        PlayerPrefs.SetInt("dt_raw", 4);
        Assert.Equal(-1, LocalPrefs.GetInt("dt_raw", -1));

        // the type name is hashed: a float never passes as an int; the value text is culture-invariant
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Under de-DE the decimal separator is a comma; the read happens after the culture is
        // restored and still yields 1.5.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        LocalPrefs.SetFloat("dt_f", 1.5f);
        System.Globalization.CultureInfo.CurrentCulture = culture;
        Assert.Equal(1.5f, LocalPrefs.GetFloat("dt_f", 0f));
        Assert.Equal(-1, LocalPrefs.GetInt("dt_f", -1));

        LocalPrefs.SetBool("dt_b", true);
        Assert.True(LocalPrefs.GetBool("dt_b"));
        PlayerPrefs.SetInt("dt_b", 0);
        // The tampered 0 is rejected, so the true seen here is the default argument, not the
        // stored value.
        Assert.True(LocalPrefs.GetBool("dt_b", true));

        LocalPrefs.SetString("dt_s", "abc");
        PlayerPrefs.SetString("dt_s", "abd");
        // A change of one character in the string is enough for the check to fail.
        Assert.Equal("def", LocalPrefs.GetString("dt_s", "def"));
        LocalPrefs.SetObj("dt_o", new List<int> { 1 });
        PlayerPrefs.SetString("dt_o", "[9]");
        List<int> obj;
        // On a failed check GetObj reports false and leaves the out value null.
        Assert.False(LocalPrefs.GetObj("dt_o", out obj));
        Assert.Null(obj);
    }

    [Fact]
    public void ResourceTablesAnswerCellsRowsAndStateNames()
    {
        IResTable fx = ResTableContainer.GetTable(ResTableContainer.spec_fx_res);
        // Get takes a row key and a column name; this table's row keys are number strings.
        Assert.Equal("fx_spec_3", fx.Get("3", ResTableContainer.sf_fxFullName));
        Assert.Equal(new[] { "fx_spec_12" }, fx.GetRow("12", ResTableContainer.sf_fxFullName));
        // GetCol returns the values of one column, 13 of them here.
        Assert.Equal(13, fx.GetCol(ResTableContainer.sf_fxFullName).Length);
        Assert.True(fx.HasKey("0"));
        // With several column names, GetRow returns their values in argument order.
        Assert.Equal(new[] { "0", "1", "0" }, ResTableContainer.GetTable("graphicMatrix").GetRow("0", "soulFx", "hitFx", "lightmap"));
        Assert.Equal("sound_bg_main", ResTableFullNameWrapper.GetItem("sound", "2", "sound"));

        Assert.Equal("mod_hero1_yinli", ResTableFullNameWrapper.GetModFullName("yinli"));
        Assert.Equal("hero1_state", ResTableFullNameWrapper.GetJobStateTblName("hero1"));
        // Action names come back with a leading "@" and sound names without one; a state with no
        // effect yields "" rather than null.
        Assert.Equal("@hero1_atk1", ResTableFullNameWrapper.GetResFullNameFromStateTbl("hero1", ResTableContainer.state_atk1, ResType.Action));
        Assert.Equal("sound_hero1_atk1", ResTableFullNameWrapper.GetResFullNameFromStateTbl("hero1", ResTableContainer.state_atk1, ResType.Sound));
        Assert.Equal("", ResTableFullNameWrapper.GetResFullNameFromStateTbl("hero1", ResTableContainer.state_stand, ResType.Fx));
        Assert.Equal(0.2f, ResTableFullNameWrapper.GetSoundDelaySecFromStateTbl("hero1", ResTableContainer.state_atk1));
        // One entry per state column, in the order stand, atk1, run.
        Assert.Equal(new[] { 0f, 0.2f, 0f }, ResTableFullNameWrapper.GetSoundDelaySecsFromStateTbl("hero1"));
        string[] actions = ResTableFullNameWrapper.GetResFullNamesFromStateTbl("hero1", ResType.Action);
        // The "@" prefix sits in front of the whole cell, so after splitting only the first name
        // carries it, as the parse below shows.
        Assert.Equal(new[] { "@show_idle_1,show_idle_2", "@hero1_atk1", "@show_runIn'show_run" }, actions);
        Assert.Equal(new[] { "", "fx_person_hero1_atk1", "" }, ResTableFullNameWrapper.GetResFullNamesFromStateTbl("hero1", ResType.Fx));

        var names = new List<string>();
        // A comma gives Rand, an apostrophe gives SeqLoop and neither gives Single; names is
        // cleared and refilled on each call, since each assertion sees only the latest names.
        Assert.Equal(ActionType.Rand, ResTableFullNameWrapper.ParseActionFullName(actions[0], names));
        Assert.Equal(new[] { "@show_idle_1", "show_idle_2" }, names);
        Assert.Equal(ActionType.SeqLoop, ResTableFullNameWrapper.ParseActionFullName("show_runIn'show_run", names));
        Assert.Equal(new[] { "show_runIn", "show_run" }, names);
        Assert.Equal(ActionType.Single, ResTableFullNameWrapper.ParseActionFullName("hero1_atk1", names));
        Assert.Equal(new[] { "hero1_atk1" }, names);
    }

    [Fact]
    public void ResTableIndexColumnAndMissingKeys()
    {
        IResTable state = ResTableContainer.GetTable("hero1_state");
        // The index column "row" lists the row keys; Get with "row" as the column returns null, so
        // the index column is not read as a value column.
        Assert.Equal(new[] { "actionFullName", "fxFullName", "soundFullName", "soundDelaySec" }, state.GetCol("row"));
        Assert.Null(state.Get("soundDelaySec", "row"));
        var row = new List<string>();
        var cols = new List<string>();
        // GetRowAll fills row and cols in step: the value and name of each state column of one
        // row.
        Assert.True(state.GetRowAll("soundDelaySec", row, cols));
        Assert.Equal(new[] { "stand", "atk1", "run" }, cols);
        Assert.Equal(new[] { "0", "0.2", "0" }, row);
        // The stand column has four rows but only two values come back: empty cells are skipped,
        // as with column "v" further down.
        Assert.Equal(new[] { "show_idle_1,show_idle_2", "0" }, state.GetCol("stand"));

        Assert.Null(state.Get("nokey", "atk1"));
        Assert.Null(state.Get("soundDelaySec", "nocol"));
        Assert.Null(state.Get(null, "atk1"));
        Assert.Null(state.GetRow("nokey", "atk1"));
        // An unknown column only puts "" in its slot, while an unknown key nulls the whole row.
        Assert.Equal(new[] { "0.2", "" }, state.GetRow("soundDelaySec", "atk1", "nocol"));
        Assert.Null(state.GetRowAll("nokey"));
        Assert.False(state.GetRowAll("nokey", row, cols));
        Assert.False(state.HasKey("nokey"));
        Assert.False(state.HasKey(null));
        Assert.Null(state.GetCol("nocol"));
        Assert.Null(ResTableContainer.GetTable("notable"));
        // GetIntItem answers int.MinValue for a key that is not in the table.
        Assert.Equal(int.MinValue, ResTableFullNameWrapper.GetIntItem("sound", "9", "sound"));

        // a downloaded resRoot with a duplicate key in a table's index column
        ResTableContainer.LoadTables();
        // The installed root is extended with a new file "dt_dup" and written with protobuf in the
        // same format the resource loader reads back on Refresh.
        ResTableContainer.ResRoot root = ResourceManager.instance.LoadResRoot("resRoot", false);
        var dup = new ResTableContainer.ResFile();
        // Key "a" appears twice in index column "k", and column "v" has an empty middle cell.
        dup.items.Add(new ResTableContainer.ResItem { key = "k", value = new List<string> { "a", "b", "a" } });
        dup.items.Add(new ResTableContainer.ResItem { key = "v", value = new List<string> { "1", "", "3" } });
        root.fileNames.Add("dt_dup");
        root.files.Add(dup);
        var ms = new MemoryStream();
        ProtoBuf.Serializer.Serialize(ms, root);
        WithDownloaded("ResTable/resRoot.res", ms.ToArray(), () =>
        {
            // Before Refresh the downloaded root is not yet read, so the new table is unknown.
            Assert.Null(ResTableContainer.GetTable("dt_dup"));
            ResourceManager.instance.Refresh();
            IResTable table = ResTableContainer.GetTable("dt_dup");
            // The duplicate key disables lookups by key for the whole table, even for the unique
            // "b", while GetCol still returns the raw column, minus empty cells.
            Assert.False(table.HasKey("a") || table.HasKey("b"));
            Assert.Null(table.Get("b", "v"));
            Assert.Equal(new[] { "a", "b", "a" }, table.GetCol("k"));
            Assert.Equal(new[] { "1", "3" }, table.GetCol("v"));
            // The other tables in the same root still load normally.
            Assert.Equal("fx_spec_3", ResTableContainer.GetTable(ResTableContainer.spec_fx_res).Get("3", ResTableContainer.sf_fxFullName));
        });
        Assert.Null(ResTableContainer.GetTable("dt_dup"));
    }

    [Fact]
    public void LanguageStringsFromItsKeyValueFile()
    {
        // Expects the fixture's language to be simplified Chinese while the key-value file answers
        // these keys in English.
        Assert.Equal("zh-Hans", LocalLanguageWrapper.CurrentLanguageCodeStr);
        Assert.Equal(LanguageCode.hans, LocalLanguageWrapper.CurrentLanguageCode);
        Assert.True(LocalLanguageWrapper.IsChina);
        Assert.False(LocalLanguageWrapper.IsTaiwan);
        Assert.Equal("Cancel", Localization.instance.Get("cancel"));
        Assert.Equal("Version {0} is available ({1} MB). Download now?", SysDelegate.getLocalStr("download"));
        Assert.Equal("The download failed. Please check your network.", Localization.instance.Get("800"));
        // A key missing from the file comes back unchanged.
        Assert.Equal("no_such_key", Localization.instance.Get("no_such_key"));
    }

    [Fact]
    public void ByteReaderLineAndCommentRules()
    {
        var lines = new ByteReader(Encoding.UTF8.GetBytes("\t\u0001ab\r\ncd\n\n  ef"));
        Assert.Equal("ab", lines.ReadLine());
        Assert.Equal("cd", lines.ReadLine());
        Assert.Equal("  ef", lines.ReadLine());
        Assert.False(lines.canRead);
        Assert.Null(lines.ReadLine());
        // Input holding only line breaks and a tab has no content line, so the first read is null.
        Assert.Null(new ByteReader(Encoding.UTF8.GetBytes("\r\n\t")).ReadLine());

        // Ten lines give five entries: "// c = 1" is a comment, "noeq" has no '=', "= x" has no
        // key, "e =" has no value, and the second "k" overwrites the first.
        string text = "// c = 1\r\n  // d = 2\nk = v\nnoeq\n= x\ne =\na=b=c\nm = x\\ny\n名 = 值\nk = w";
        Dictionary<string, string> dict = new ByteReader(Encoding.UTF8.GetBytes(text)).ReadDictionary();
        Assert.Equal(5, dict.Count);
        // Only "//" at the very start of a line marks a comment; the indented line is kept as key
        // "// d", with spaces around '=' trimmed.
        Assert.Equal("2", dict["// d"]);
        Assert.Equal("w", dict["k"]);
        // The line is split at the first '=', so the rest, "b=c", is the value.
        Assert.Equal("b=c", dict["a"]);
        // The two characters backslash and n in a value become a real newline.
        Assert.Equal("x\ny", dict["m"]);
        Assert.Equal("值", dict["名"]);
    }

    [Fact]
    public void DownloadedConfigReplacesInstalledAfterRefresh()
    {
        // The first LoadConfig caches the installed config; the download is seen only after
        // Refresh, as the first assertion inside shows.
        ResourceManager.instance.LoadConfig();
        string installed = File.ReadAllText(Path.Combine(Application.dataPath, "LocalResource.bundle/Config/config.json"));
        WithDownloaded("Config/config.json", Encoding.UTF8.GetBytes(installed.Replace("\"timeout\": 10", "\"timeout\": 99").Replace("1.0.0", "9.9.9")), () =>
        {
            Assert.Equal(10, ResourceManager.instance.LoadConfig()["timeout"]);
            ResourceManager.instance.Refresh();
            Assert.Equal(99, ResourceManager.instance.LoadConfig()["timeout"]);
            Assert.Equal("9.9.9", ResourceManager.instance.LoadConfig()["version"]);
            // The installed version stays 1.0.0 even while the downloaded config says 9.9.9.
            Assert.Equal("1.0.0", ResourceManager.instance.installVersion().ToString());
        });
        Assert.Equal(10, ResourceManager.instance.LoadConfig()["timeout"]);
    }

    [Fact]
    public void BundleCacheKeepsAndUnloadsOnForce()
    {
        // A loaded asset is cached: a non-forced GarbageCollect keeps it, a forced one unloads it
        // so the next load yields a new object, while the old one still passes Unity's null check.
        UnityEngine.Object first = ResourceManager.instance.LoadAsset("fx_spec_5");
        Assert.Equal("fx_spec_5", first.name);
        Assert.Same(first, ResourceManager.instance.LoadAsset("fx_spec_5"));
        ResourceManager.instance.GarbageCollect(false);
        Assert.Same(first, ResourceManager.instance.LoadAsset("fx_spec_5"));
        ResourceManager.instance.GarbageCollect(true);
        UnityEngine.Object second = ResourceManager.instance.LoadAsset("fx_spec_5");
        Assert.NotSame(first, second);
        Assert.Same(second, ResourceManager.instance.LoadAsset("fx_spec_5"));
        Assert.True(first != null);
        // An unknown asset name loads as null.
        Assert.Null(ResourceManager.instance.LoadAsset("no_such_asset"));
    }

    [Fact]
    public void LightmapPathFromRoot()
    {
        var scene = new GameObject("Scene");
        var house = new GameObject("House");
        var roof = new GameObject("Roof");
        house.transform.parent = scene.transform;
        roof.transform.parent = house.transform;
        try
        {
            // DoGetNameFromRoot builds the path below the nearest ancestor with the given name,
            // the full slash-joined path from the scene root when no ancestor matches, and just
            // the transform's own name when it is itself the named root.
            Assert.Equal("Roof", LightmapInfo.DoGetNameFromRoot("House", roof.transform));
            Assert.Equal("Scene/House/Roof", LightmapInfo.DoGetNameFromRoot("Other", roof.transform));
            Assert.Equal("Scene", LightmapInfo.DoGetNameFromRoot("Scene", scene.transform));
        }
        finally
        {
            // Destroying the top object also destroys House and Roof.
            UnityEngine.Object.DestroyImmediate(scene);
        }
    }
}
