using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The daily bonus island's keys, through the lobby's daily bonus form and the server stand-in.
/// The island itself, with its chests and safe, is an asset bundle that this build does not have.
/// </summary>
public class DailyBonusTests
{
    private static GameObject Node(string name, Transform parent, params Type[] components)
    {
        return GameSession.Node(name, parent, components);
    }

    private static Transform Panel(string name, Transform parent, params string[] texts)
    {
        var panel = Node(name, parent).transform;
        foreach (var text in texts)
            Node(text, panel, typeof(TextMeshProUGUI));
        return panel;
    }

    /// <summary>
    /// Moving to the bonus island shows the keys and offers the day's free key; taking it counts
    /// one key, and the free key gives way to buying one while the next free key is waited for.
    /// </summary>
    [Fact]
    public void FreeKeyIsCountedAndThenBuyingIsOffered()
    {
        using (var game = GameSession.Start())
        {
            Transform content = null;
            // The lobby scene's camera and event system.
            CameraBehaviour.Instance = new GameObject("Camera").AddComponent<CameraBehaviour>();
            new GameObject("EventSystem", typeof(EventSystem));
            game.Lobby((root, frames) =>
            {
                Node("SoundRoot", root);
                content = Node("Content", Node("DailyBonusForm", root).transform).transform;
                Node("buyButtonText", Node("BuyKeyButton", Panel("buyKeysPanel", content), typeof(Button), typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
                Node("GetFreeKeyButton", Panel("freeKeysPanel", content), typeof(Button), typeof(ScaleControlEffect));
                Node("DailyBonusButton", Panel("dailyBonusPanel", content), typeof(Button));
                Node("ButtonPanel", content, typeof(FadeSpriteEffect), typeof(ScaleControlEffect));
                Node("keyCountText", Node("KeyCountPanel", content, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
                var safe = Node("SafeTimerPanel", content, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform;
                Node("safeTimer", safe, typeof(TextMeshProUGUI), typeof(TimerController));
                Node("safeOpenText", safe, typeof(TextMeshProUGUI));
                Node("timerText", content, typeof(TextMeshProUGUI), typeof(TimerController));
                Node("dailyBonusTimerText", Panel("dailyTimerPanel", content), typeof(TextMeshProUGUI), typeof(TimerController));
                Node("cetnerTimerText", Panel("cetnerTimerPanel", content), typeof(TextMeshProUGUI), typeof(TimerController));
                var result = Node("ResultContent", content, typeof(MoveControlEffect)).transform;
                Node("ResultText", result, typeof(TextMeshProUGUI));
                Node("OkButton", result, typeof(Button));
                Panel("MultyplierPanel", content, "GoldText", "SilverText", "BronzeText").gameObject.AddComponent<ScaleControlEffect>();
            });
            // The player has finished the first tutorial, which leaves the roulette on screen.
            TutorialManager.Instance.SetStateTutorial(TutorialState.Complete);
            game.Forms.RegisterForm(FormType.RouletteForm);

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
        }
    }
}
