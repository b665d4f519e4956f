using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The daily bonus island's keys, through the lobby's daily bonus form and the server stand-in.
/// The island itself, with its chests and safe, is an asset bundle that this build does not have.
/// </summary>
public class DailyBonusTests
{
    private static Transform Panel(string name, Transform parent, params string[] texts)
    {
        var panel = GameSession.Node(name, parent).transform;
        foreach (var text in texts)
            GameSession.Node(text, panel, typeof(TextMeshProUGUI));
        return panel;
    }

    /// <summary>
    /// Moving to the bonus island shows the keys and offers the day's free key; taking it counts
    /// one key, and the free key gives way to buying one while the next free key is waited for.
    /// The key opens the gold chest, whose gold the result shows.
    /// </summary>
    [Fact]
    public void FreeKeyIsCountedAndThenBuyingIsOfferedAndTheKeyOpensAChest()
    {
        using (var game = GameSession.Start())
        {
            Transform content = null;
            GameSession.LobbyScene("building_shine", "coins1");
            game.Lobby((root, frames) =>
            {
                GameSession.Node("SoundRoot", root);
                content = GameSession.Node("Content", GameSession.Node("DailyBonusForm", root).transform).transform;
                GameSession.Node("buyButtonText", GameSession.Node("BuyKeyButton", Panel("buyKeysPanel", content), typeof(Button), typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
                GameSession.Node("GetFreeKeyButton", Panel("freeKeysPanel", content), typeof(Button), typeof(ScaleControlEffect));
                GameSession.Node("DailyBonusButton", Panel("dailyBonusPanel", content), typeof(Button));
                GameSession.Node("GoldFakeButton", content, typeof(Button));
                GameSession.Node("ButtonPanel", content, typeof(FadeSpriteEffect), typeof(ScaleControlEffect));
                GameSession.Node("keyCountText", GameSession.Node("KeyCountPanel", content, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
                var safe = GameSession.Node("SafeTimerPanel", content, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform;
                GameSession.Node("safeTimer", safe, typeof(TextMeshProUGUI), typeof(TimerController));
                GameSession.Node("safeOpenText", safe, typeof(TextMeshProUGUI));
                GameSession.Node("timerText", content, typeof(TextMeshProUGUI), typeof(TimerController));
                GameSession.Node("dailyBonusTimerText", Panel("dailyTimerPanel", content), typeof(TextMeshProUGUI), typeof(TimerController));
                GameSession.Node("cetnerTimerText", Panel("cetnerTimerPanel", content), typeof(TextMeshProUGUI), typeof(TimerController));
                var result = GameSession.Node("ResultContent", content, typeof(MoveControlEffect)).transform;
                GameSession.Node("ResultText", result, typeof(TextMeshProUGUI));
                GameSession.Node("OkButton", result, typeof(Button));
                Panel("MultyplierPanel", content, "GoldText", "SilverText", "BronzeText").gameObject.AddComponent<ScaleControlEffect>();
            });
            // The player has finished the first tutorial.
            GameSession.CompleteFirstTutorial();

            // What the scene selector's daily bonus button does.
            game.Forms.MoveToScene(CameraPositions.Bonus);
            game.RunUntilReceived("dailyBonusDataRequest");
            var form = (DailyBonusForm)game.Forms.Get(FormType.DailyBonusForm);
            Assert.True(EngineLoop.RunUntil(() => form.IsOpened, 5f));
            var keys = content.Find("KeyCountPanel/keyCountText").GetComponent<TextMeshProUGUI>();
            Assert.Equal("x0", keys.text);
            Assert.True(content.Find("freeKeysPanel").gameObject.activeSelf);

            content.Find("freeKeysPanel/GetFreeKeyButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("getDailyBonusKey");
            Assert.Equal("x1", keys.text);
            Assert.False(content.Find("freeKeysPanel").gameObject.activeSelf);
            Assert.True(content.Find("buyKeysPanel").gameObject.activeSelf);

            // The bonus island as its bundle brings it, which this build does not have: the gold
            // chest, which IslandCollection keeps.
            var island = new GameObject("island_bonus");
            GameSession.Node("chest_gold", island.transform);
            typeof(IslandCollection).GetField("dailyBonusIsland", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(IslandCollection.Instance, new DailyBonusIsland(island.transform, null, IslandCollection.Instance.fxManager));
            content.Find("GoldFakeButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("getDailyBonusChest");
            var result = content.Find("ResultContent/ResultText").GetComponent<TextMeshProUGUI>();
            Assert.True(EngineLoop.RunUntil(() => result.text.Length > 0, 5f));
            Assert.Equal("You got 3000 gold", result.text);
            Assert.Equal("x0", keys.text);
        }
    }
}
