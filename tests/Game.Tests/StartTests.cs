using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsThroughAuthAndTheLobbyLoginIntoTheGameData()
    {
        using (var game = GameSession.Start())
        {
            Assert.Equal(new[] { "login", "ppoints", "gameData" }, game.Server.Received.GetRange(0, 3).ToArray());
            Assert.Equal("1", PlayerData.login);
            Assert.Equal(1000, game.Forms.Gold);
            Assert.Equal(50, game.Forms.Spins);

            // A tutorial state that comes without its condition list still sets the tutorial.
            GameSession.Receive("[{\"getTutorialStates\":{\"initialState\":41}}]");
            Assert.Equal(TutorialState.Complete, TutorialManager.Instance.GetCurrentState());
        }
    }

    /// <summary>The lobby's achievements, as the player's level stands, go on to Google Play once signed in.</summary>
    [Fact]
    public void TheLobbysAchievementsReachGooglePlay()
    {
        var log = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => log.Add(message);
        Application.logMessageReceived += onLog;
        try
        {
            using (var game = GameSession.Start())
            {
                Assert.True(EngineLoop.RunUntil(() => log.Contains("GooglePlayManager: achievement level_10 steps 1"), 5f));
            }
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }
    }
}
