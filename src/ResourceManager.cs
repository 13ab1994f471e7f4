/*
 * Reads the game's resources by their path below the resource root (e.g. "Config/config.json").
 * A file unzipped into PathManager.DownloadPath wins over the installed one, which is read through
 * AndroidFileReader. The config is kept once read; Refresh drops it and the loaded tables so that
 * files downloaded since are read from then on. Assets are loaded as bundles kept in a BundleCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LocalUtils;

public class ResourceManager : SingletonBehaviour<ResourceManager>
{
    const string configFile = "Config/config.json";
    const string lightmapInfoFile = "Config/lmInfo.lm";
    const string resTableDir = "ResTable/";
    const string resTableSuffix = ".res";
    const string languageDir = "Language/";
    const string languageSuffix = ".txt";
    const string bundleDir = "Bundles/";
    static readonly string[] assetExts = new string[] { ".prefab", ".ogg", ".png", ".bytes" };

    BundleCache bundleCache = new BundleCache();
    Dictionary<string, object> config;

    string DownloadedFile(string relPath)
    {
        return PathManager.instance.DownloadPath + "/" + relPath;
    }

    string InstalledFile(string relPath)
    {
        return PathManager.instance.installedDir + "/" + relPath;
    }

    // null when neither a downloaded nor an installed file exists
    byte[] ReadFile(string relPath)
    {
        string downloaded = DownloadedFile(relPath);
        if (File.Exists(downloaded))
            return File.ReadAllBytes(downloaded);
        if (AndroidFileReader.FileExist(InstalledFile(relPath)))
            return AndroidFileReader.ReadFile(InstalledFile(relPath));
        return null;
    }

    T ReadPb<T>(string relPath) where T : class
    {
        byte[] bytes = ReadFile(relPath);
        if (bytes == null)
            return null;
        using (MemoryStream ms = new MemoryStream(bytes))
        {
            return ProtoBuf.Serializer.Deserialize<T>(ms);
        }
    }

    public Dictionary<string, object> LoadConfig()
    {
        if (config == null)
            config = Utils.FromJson<Dictionary<string, object>>(System.Text.Encoding.UTF8.GetString(ReadFile(configFile)));
        return config;
    }

    public byte[] LoadCode()
    {
        byte[] code = ReadFile(PathManager.instance.codeFile);
        return code ?? new byte[0];
    }

    // the version of the installed package, whatever has been downloaded
    public Version installVersion()
    {
        byte[] bytes = AndroidFileReader.ReadFile(InstalledFile(configFile));
        var dict = Utils.FromJson<Dictionary<string, object>>(System.Text.Encoding.UTF8.GetString(bytes));
        string[] parts = ((string)dict["version"]).Split('.');
        return new Version(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
    }

    public LightmapInfos LoadLightmapInfos()
    {
        return ReadPb<LightmapInfos>(lightmapInfoFile);
    }

    // The tables are shipped unencoded, so decode is not used.
    public ResTableContainer.ResRoot LoadResRoot(string tblName, bool decode)
    {
        return ReadPb<ResTableContainer.ResRoot>(resTableDir + tblName + resTableSuffix);
    }

    public byte[] LoadLanguage(string languageCode)
    {
        return ReadFile(languageDir + languageCode + languageSuffix);
    }

    public UnityEngine.Object LoadAsset(string name)
    {
        AssetBundle bundle = bundleCache.FindBundle(name);
        if (bundle != null)
        {
            bundleCache.UpdateBundle(name);
            return bundle.mainAsset;
        }

        for (int i = 0; i < assetExts.Length; i++)
        {
            string relPath = bundleDir + name + assetExts[i];
            string path = DownloadedFile(relPath);
            if (!File.Exists(path))
            {
                if (!AndroidFileReader.FileExist(InstalledFile(relPath)))
                    continue;
                path = Path.Combine(Application.dataPath, InstalledFile(relPath));
            }
            bundle = AssetBundle.CreateFromFile(path);
            bundleCache.AddCache(name, bundle);
            return bundle.mainAsset;
        }
        Debug.LogError("no asset named " + name);
        return null;
    }

    public void Refresh()
    {
        config = null;
        bundleCache.GarbageCollect(true);
        ResTableContainer.UnloadAll();
    }

    public void GarbageCollect(bool force)
    {
        bundleCache.GarbageCollect(force);
    }
}
