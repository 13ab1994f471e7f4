/*
 * The download view over UnityEngine.WWW. Create posts to HttpBehaviour's serverURL + url; Get and
 * Post are what SysDelegate.wwwGet and wwwPost hand out (a url that isn't absolute is taken
 * relative to serverURL). A null body makes WWW send a GET.
 */
using System.Collections.Generic;
using UnityEngine;

public class WWWAdapter : AbstractWWWAdapter
{
    private WWW www;

    private WWWAdapter(WWW www)
    {
        this.www = www;
    }

    public static WWWAdapter Create(string url, byte[] body, Dictionary<string, string> headers, bool isRetrying)
    {
        return Post(HttpBehaviour.instance.serverURL + url, body, headers);
    }

    public static WWWAdapter Get(string url)
    {
        return new WWWAdapter(new WWW(Absolute(url)));
    }

    public static WWWAdapter Post(string url, byte[] body, Dictionary<string, string> headers)
    {
        return new WWWAdapter(new WWW(Absolute(url), body, headers));
    }

    private static string Absolute(string url)
    {
        return url.Contains("://") ? url : HttpBehaviour.instance.serverURL + url;
    }

    public override void Dispose()
    {
        www.Dispose();
    }

    public override bool isDone
    {
        get { return www.isDone; }
    }

    public override float progress
    {
        get { return www.progress; }
    }

    public override byte[] bytes
    {
        get { return www.bytes; }
    }

    public override string error
    {
        get { return www.error; }
    }
}
