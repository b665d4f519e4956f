using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Starts the game as the player does: the server stand-in on this machine and the start object,
/// then runs frames until the lobby has sent the game data.
/// </summary>
internal sealed class GameSession : IDisposable
{
    private GameSession()
    {
        TestSetup.Reset();
        Server = new GameServer.Server();
        Server.Start();
    }

    private readonly System.Collections.Generic.Dictionary<string, int> handled = new System.Collections.Generic.Dictionary<string, int>();

    public GameServer.Server Server { get; }

    public FormManager Forms
    {
        get { return FormManager.Instance; }
    }

    public static GameSession Start()
    {
        var session = new GameSession();
        new GameObject("StartGameManager").AddComponent<StartGameManager>();
        EngineLoop.RunUntil(() => FormManager.Instance != null && FormManager.Instance.GetLastGameData() != null, 30f);
        foreach (var command in session.Server.Received.ToArray())
        {
            session.handled[command] = session.Server.Received.FindAll(c => c == command).Count;
        }

        return session;
    }

    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Plays the engine's part in loading the lobby's GUI scene, which is not in this build: build
    /// makes the scene's objects under its root (the forms' objects) and under FrameRoot (the frame
    /// templates), and FormManager initialises the scene as it does once the scene is loaded,
    /// creating the forms that find their objects.
    /// </summary>
    public FormManager Lobby(Action<Transform, Transform> build)
    {
        new GameObject("Canvas", typeof(RectTransform));
        var root = new GameObject("guiscene", typeof(RectTransform));
        build(root.transform, Node("FrameRoot", root.transform).transform);

        var resources = (IResourceManager)typeof(FormManager).GetField("resourceManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Forms);
        var sceneType = typeof(FormManager).GetNestedType("SceneDesc", BindingFlags.NonPublic);
        var scene = Activator.CreateInstance(sceneType, true);
        sceneType.GetProperty("Type").SetValue(scene, GuiSceneType.Lobby);
        typeof(FormManager).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Forms, new[] { resources.GetSceneAssetBundle("guiscene", "guiscene"), root, scene });
        return Forms;
    }

    /// <summary>
    /// Runs frames until the lobby has got the command once more than when the session started or
    /// this was last asked for it, so a command sent before the call counts, and a bit more for the
    /// reply to be handled.
    /// </summary>
    public void RunUntilReceived(string command)
    {
        int seen;
        handled.TryGetValue(command, out seen);
        EngineLoop.RunUntil(() => Server.Received.FindAll(c => c == command).Count > seen, 10f);
        handled[command] = Server.Received.FindAll(c => c == command).Count;
        EngineLoop.Run(0.2f);
    }

    public void Dispose()
    {
        Server.Dispose();
        TestSetup.Reset();
    }
}
