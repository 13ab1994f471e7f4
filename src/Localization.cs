/*
 * The current language's strings, read from its key = value file (Language/<code>.txt) for
 * LocalLanguageWrapper.CurrentLanguageCodeStr. Get answers the key itself when it is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class Localization
{
    static Localization mInstance;

    Dictionary<string, string> mDictionary = new Dictionary<string, string>();

    public static Localization instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new Localization();
                mInstance.Refresh();
            }
            return mInstance;
        }
    }

    public void Refresh()
    {
        byte[] bytes = ResourceManager.instance.LoadLanguage(LocalLanguageWrapper.CurrentLanguageCodeStr);
        mDictionary = new ByteReader(bytes).ReadDictionary();
    }

    public string Get(string key)
    {
        string val;
        if (mDictionary.TryGetValue(key, out val))
            return val;
        return key;
    }
}
