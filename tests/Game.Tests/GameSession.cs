using System;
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
        return session;
    }

    /// <summary>Runs frames until the lobby has answered the command, or fails.</summary>
    public void RunUntilReceived(string command)
    {
        var count = Server.Received.FindAll(c => c == command).Count;
        EngineLoop.RunUntil(() => Server.Received.FindAll(c => c == command).Count > count, 10f);
        EngineLoop.Run(0.2f);
    }

    public void Dispose()
    {
        Server.Dispose();
        TestSetup.Reset();
    }
}
