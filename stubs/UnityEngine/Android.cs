// Stand-in for Unity's bridge to the phone's Java classes and for the game's Java helpers, which are not
// available here. AndroidJavaClass calls a static method of the stand-in class that has the Java class's
// name: ReachHelper answers from this machine's network interfaces, XqPushHelper keeps what is registered,
// AssetHelper reads the installed package's files under Application.dataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        readonly Type type;

        public AndroidJavaClass(string className)
        {
            type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(className, false))
                .FirstOrDefault(t => t != null);
            if (type == null)
                throw new Exception("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }

        object Invoke(string methodName, object[] args)
        {
            MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            return m.Invoke(null, args);
        }

        public void Dispose() { }
    }
}

namespace com.DrasaVan.Reachability
{
    /// <summary>Reachability from the machine's own interfaces; contacts no host. Override forces "wifi", "mobile" or "none".</summary>
    public static class ReachHelper
    {
        public static string Override;

        static IEnumerable<NetworkInterface> Up()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        public static void Init(string host) { }
        public static void Broadcast() { }

        public static int IsInternetReachable() { return Override != null ? (Override != "none" ? 1 : 0) : (Up().Any() ? 1 : 0); }

        public static int IsWiFi()
        {
            if (Override != null)
                return Override == "wifi" ? 1 : 0;
            return Up().Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || n.NetworkInterfaceType == NetworkInterfaceType.Ethernet) ? 1 : 0;
        }

        public static int IsMobile() { return IsInternetReachable() > 0 && IsWiFi() == 0 ? 1 : 0; }
    }
}

namespace com.DrasaVan.xqPush
{
    /// <summary>Keeps the push account and tags the game registers.</summary>
    public static class XqPushHelper
    {
        public static string receiver;
        public static string account;
        public static readonly List<string> tags = new List<string>();

        public static void initXqPush(string objectName, string onNotification, string onRecvMsg) { receiver = objectName; }
        public static void registerAccount(string user) { account = user; }
        public static void registerTag(string tag) { tags.Add(tag); }
    }
}

namespace com.DrasaVan.Utils
{
    /// <summary>Reads the installed package's files, paths relative to Application.dataPath.</summary>
    public static class AssetHelper
    {
        public static int FileExist(string path) { return File.Exists(Path.Combine(UnityEngine.Application.dataPath, path)) ? 1 : 0; }

        public static byte[] ReadFile(string path) { return File.ReadAllBytes(Path.Combine(UnityEngine.Application.dataPath, path)); }
    }
}
