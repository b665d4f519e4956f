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
        }
    }
}
