/*
 * Boots the game once for every test, as the example's host does: the Logo scene, then Game, against the
 * server stand-in on a free loopback port, with the installed data copied to a temporary folder (the
 * settings Application.dataPath and persistentDataPath point there). The engine and the scripts keep
 * static state, so the tests run one at a time in one collection and put back what they change.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

public class GameFixture : IDisposable
{
    public static GameServer.Server Server;
    public static bool Started;

    public GameFixture()
    {
        string root = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Game.CopyDir(Game.RepoPath("Assets"), Path.Combine(root, "Assets"));
        Directory.SetCurrentDirectory(root);
        Application.dataPath = "Assets";
        Application.persistentDataPath = "PersistentData";
        Server = Game.StartServer(null);
        string config = "Assets/LocalResource.bundle/Config/config.json";
        File.WriteAllText(config, File.ReadAllText(config).Replace("localhost:18080", "localhost:" + Server.Port));
        Host.RegisterScenes();
        Host.InstallCode();
        Application.LoadLevel("Logo");
        Started = PlayerLoop.RunUntil(() => UIController.instance != null && UIController.instance.uiManager != null, 60f);
    }

    public void Dispose()
    {
        Server.Stop();
    }
}

public static class Game
{
    public static string RepoPath(string relative)
    {
        string root = typeof(Game).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;
        return Path.GetFullPath(Path.Combine(root, relative));
    }

    public static void CopyDir(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    /// <summary>A server stand-in on a free port with the default data, server.json edited by edit when given.</summary>
    public static GameServer.Server StartServer(Action<JsonObject> edit)
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N"));
        CopyDir(RepoPath("stubs/GameServer/data"), dir);
        if (edit != null)
        {
            string file = Path.Combine(dir, "server.json");
            JsonObject json = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            edit(json);
            File.WriteAllText(file, json.ToJsonString());
        }
        GameServer.Server server = new GameServer.Server(dir);
        server.Start(0);
        return server;
    }

    /// <summary>Runs frames until cond holds; fails the test after timeoutSec.</summary>
    public static void Run(Func<bool> cond, float timeoutSec = 20f)
    {
        Assert.True(PlayerLoop.RunUntil(cond, timeoutSec), "timed out");
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.Step();
    }

    /// <summary>Points the client at server and runs the key exchange; answers the handshake's error, null on success.</summary>
    public static string Connect(GameServer.Server server)
    {
        HttpBehaviour.instance.serverURL = "http://localhost:" + server.Port + "/game/";
        string error = "pending";
        HttpBehaviour.instance.ConnectServer((e, config) => error = e);
        Run(() => error != "pending");
        return error;
    }
}
