// Stand-in for the Unity player: it does the engine's part at start. It starts the server stand-in
// on this machine, creates the start object of the first scene (a GameObject with
// StartGameManager), runs the frame loop for the game seconds given on the command line, and exits.
using System;
using System.Globalization;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
        using (var server = new GameServer.Server())
        {
            server.Start();
            Debug.Log("Server stand-in listening at " + server.Prefix);
            new GameObject("StartGameManager").AddComponent(Type.GetType("StartGameManager, Game", true));
            EngineLoop.Run(seconds);
            EngineLoop.Quit();
        }

        return 0;
    }
}
