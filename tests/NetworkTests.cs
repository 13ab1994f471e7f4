using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[Collection("game")]
public class NetworkTests : IDisposable
{
    /// <summary>
    /// Each entry is the message id, a space, then the message argument, so begin and loaded
    /// messages can be matched by their argument text.
    /// </summary>
    readonly List<string> events = new List<string>();
    /// <summary>
    /// The delegates are kept so Dispose can unsubscribe the same instances; a new lambda would not
    /// match the subscribed one.
    /// </summary>
    readonly Dictionary<int, Action<object>> handlers = new Dictionary<int, Action<object>>();

    public NetworkTests()
    {
        foreach (int id in new[] { EventId.MSG_BEGIN_LOADING, EventId.MSG_HAVE_LOADED, EventId.MSG_TIME_OUT })
        {
            // The foreach variable is a fresh variable in each iteration, so each recorder writes
            // its own id.
            handlers[id] = arg => events.Add(id + " " + arg);
            MsgCenterT<int>.instance.Subscribe(id, handlers[id]);
        }
    }

    public void Dispose()
    {
        foreach (var h in handlers)
            MsgCenterT<int>.instance.Unsubscribe(h.Key, h.Value);
        Game.Connect(GameFixture.Server);
    }

    static string Connect(out ConnectServer config)
    {
        // The callback sets error to null on success, so null cannot mean "not answered yet"; this
        // sentinel can.
        string error = "pending";
        ConnectServer answer = null;
        HttpBehaviour.instance.ConnectServer((e, c) => { error = e; answer = c; });
        Game.Run(() => error != "pending");
        config = answer;
        return error;
    }

    static string Login(string usr, string pwd, out UserLoginResponse resp)
    {
        string error = "pending";
        UserLoginResponse answer = null;
        HttpBehaviour.instance.Login(usr, pwd, (e, r) => { error = e; answer = r; });
        Game.Run(() => error != "pending");
        resp = answer;
        return error;
    }

    [Fact]
    public void HandshakeSetsSessionAndReturnsServerConfigOrTheError()
    {
        ConnectServer config;
        Assert.Null(Connect(out config));
        Assert.True(HttpBehaviour.instance.IsServerConnect);
        Assert.Equal("Welcome. This is the stand-in server.", config.notice);
        Assert.Equal("No activity at the moment.", config.activity);

        // Binds port 0 to get a free port from the system, then stops listening, so the client's
        // connection is refused.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int closed = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpBehaviour.instance.serverURL = "http://127.0.0.1:" + closed + "/game/";
        Assert.NotNull(Connect(out config));
        // On a failed handshake the callback gets no config and the client drops its connected
        // state.
        Assert.Null(config);
        Assert.False(HttpBehaviour.instance.IsServerConnect);
    }

    [Fact]
    public void LoginAnswersZonesAndPlayerId()
    {
        UserLoginResponse resp;
        Assert.Null(Login("demo", "demo", out resp));
        Assert.Equal("10001", resp.playerId);
        Assert.Equal(new[] { "zone1", "zone2" }, resp.zones.Select(z => z.name));
        Assert.Equal(new[] { 1, 0 }, resp.zones.Select(z => z.status));
    }

    [Fact]
    public void LoginWithWrongPasswordAnswers933()
    {
        UserLoginResponse resp;
        Assert.Equal("933", Login("demo", "wrong", out resp));
        Assert.Null(resp);
    }

    [Fact]
    public void RequestIsAnsweredThroughSessionKeysWithLoadingMessagesAndRetryRepeatsIt()
    {
        var answers = new List<CheckDownloadBackResp>();
        // Any request is framed by a begin message and a loaded message that carry the same
        // argument.
        HttpBehaviour.instance.Request<CheckDownloadBackReq, CheckDownloadBackResp>("update/checkDownloadBack",
            new CheckDownloadBackReq { majorVersion = 1 }, (e, r) => answers.Add(r));
        Game.Run(() => answers.Count == 1);
        Assert.True(answers[0].update);
        Assert.Equal("1.0.2", new Version(answers[0].majorVersion, answers[0].subVersion, answers[0].macroVersion).ToString());
        Assert.Equal(2, events.Count);
        Assert.StartsWith(EventId.MSG_BEGIN_LOADING + " ", events[0]);
        // The loaded entry is rebuilt from the begin entry's text past its first three characters,
        // so both messages must carry the same argument.
        Assert.Equal(EventId.MSG_HAVE_LOADED + events[0].Substring(3), events[1]);

        // Retry sends the last request again and produces its own pair of messages, which makes
        // four in all.
        HttpBehaviour.instance.Retry();
        Game.Run(() => answers.Count == 2);
        Assert.Equal(1, answers[1].majorVersion);
        Assert.Equal(4, events.Count);
    }

    [Fact]
    public void ConcurrentRequestsHaveTheirOwnIdsAndFailuresAreAnswered()
    {
        var answers = new List<string>();
        OnServerResponse<CheckDownloadBackResp> add = (e, r) => answers.Add(e ?? "ok " + r.update);
        HttpBehaviour.instance.Request("update/checkDownloadBack", new CheckDownloadBackReq(), add);
        HttpBehaviour.instance.Request("update/none", new CheckDownloadBackReq(), add);
        // Both begin messages are recorded before any frame runs, and their differing arguments
        // show that each request has its own id.
        Assert.NotEqual(events[0], events[1]);
        HttpBehaviour.instance.Request("update/checkDownloadBack", new object(), add);
        // One answer has already arrived when the third call returns, before any frame runs.
        // Skip(1) drops that entry, and OrderBy is used because the two network answers can come
        // back in either order.
        Assert.Single(answers);
        Game.Run(() => answers.Count == 3, 5f);
        Assert.Equal(new[] { "922", "ok True" }, answers.Skip(1).OrderBy(a => a));
    }

    [Fact]
    public void SilentServerTimesOutWithMessage900()
    {
        // The listener accepts connections into its backlog but never reads or replies, so
        // requests hang until the client's timeout.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            HttpBehaviour.instance.serverURL = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/game/";
            bool answered = false;
            string unrepeated = null;
            // The first request uses the default flags, and its callback must never run. The
            // second passes explicit flags and is the one answered with the timeout code.
            HttpBehaviour.instance.Request<CheckDownloadBackReq, CheckDownloadBackResp>("update/checkDownloadBack",
                new CheckDownloadBackReq(), (e, r) => answered = true);
            HttpBehaviour.instance.Request<CheckDownloadBackReq, CheckDownloadBackResp>("update/checkDownloadBack",
                new CheckDownloadBackReq(), (e, r) => unrepeated = e, true, true, false, false);
            Game.Run(() => unrepeated != null, 15f);
            // The second recorded message is a loaded message with the first begin's argument, and
            // the third is the timeout message with code 900.
            Assert.Equal(EventId.MSG_HAVE_LOADED + events[0].Substring(3), events[1]);
            Assert.Equal(EventId.MSG_TIME_OUT + " 900", events[2]);
            Assert.False(answered);
            Assert.Equal("900", unrepeated);
        }
        finally
        {
            // The listener is stopped even when an assertion fails. serverURL is put back by
            // Dispose.
            silent.Stop();
        }
    }
}
