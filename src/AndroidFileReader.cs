#if UNITY_ANDROID&&!UNITY_EDITOR
using UnityEngine;

public static class AndroidFileReader
{

    private static AndroidJavaClass assetHelper;
    static AndroidFileReader()
    {
        assetHelper = new AndroidJavaClass("com.DrasaVan.Utils.AssetHelper");
    }

    public static bool FileExist(string path)
    {
        return assetHelper.CallStatic<int>("FileExist", path) > 0;
    }

    public static byte[] ReadFile(string path)
    {
        return assetHelper.CallStatic<byte[]>("ReadFile", path);
    }
}

#endif
