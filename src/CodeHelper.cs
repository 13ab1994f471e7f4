/*
 * Loads a code assembly from bytes supplied by ResourceManager and resolves class names against
 * it, caching each hit by name. A lookup tries the loaded assembly first, ignoring case, and then
 * falls back to Assembly-CSharp. Misses are not cached, so they are looked up again on every call.
 * Refresh clears the cache and reloads the bytes.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

public class CodeHelper : SingletonBehaviour<CodeHelper>
{
    Assembly assembly;

    Dictionary<string, Type> types = new Dictionary<string, Type>();

    protected override void Awake()
    {
        base.Awake();

        // The ResourceManager component is added here, before LoadCode is called on its instance.
        var gb = new GameObject("ResourceManager");
        gb.AddComponent<ResourceManager>();
        var code = ResourceManager.instance.LoadCode();
        // An empty byte array leaves assembly null, and GetType then searches Assembly-CSharp
        // only.
        if (code.Length > 0)
            assembly = Assembly.Load(code);
    }

    public void Refresh()
    {
        types.Clear();
        var code = ResourceManager.instance.LoadCode();
        if (code.Length > 0)
            assembly = Assembly.Load(code);
    }

    public Type GetType(string className)
    {
        if (types.ContainsKey(className))
            return types[className];

        Type tp = null;
        if (assembly != null)
        {
            tp = assembly.GetType(className, false, true);

            // find in current assembly, may be not finished yet
            if (tp == null)
                tp = Type.GetType(className + ",Assembly-CSharp", false, true);

            if (tp != null)
                types.Add(className, tp);

            return tp;
        }

        tp = Type.GetType(className + ",Assembly-CSharp", false, true);
        if (tp != null)
            types.Add(className, tp);

        return tp;
    }
}
