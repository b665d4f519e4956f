using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RouletteTests
{
    /// <summary>
    /// Plays the engine's part in loading the lobby's 3D scene, which is not in this build: the
    /// cameras and the effect roots that FxManager starts on. The effects bundle is not in the
    /// stand-in either, so its load fails; the effects the roulette creates are handed to
    /// FxManager as prefabs, the way it takes them from the bundle.
    /// </summary>
    private static void LobbyScene()
    {
        CameraBehaviour.Instance = new GameObject("Camera", typeof(Camera)).AddComponent<CameraBehaviour>();
        new GameObject("UICamera", typeof(Camera));
        new GameObject("FxCamera", typeof(Camera)).transform.SetParent(new GameObject("FxCameraRig").transform, false);
        var lobby = new GameObject("lobby").transform;
        var fxRoot = new GameObject("FX").transform;
        var fxPool = new GameObject("FXPool").transform;
        fxRoot.SetParent(lobby, false);
        fxPool.SetParent(lobby, false);

        var fx = IslandCollection.Instance.fxManager;
        fx.Init(fxRoot, fxPool, lobby);
        var descriptions = (IDictionary)typeof(FxManager).GetField("fxDescriptionList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fx);
        Assert.True(EngineLoop.RunUntil(() => descriptions.Contains("coins1"), 5f));
        GameSession.FakeEffects(fx, "spin_coin_fly", "spin2", "coins1", "coins2", "coins3", "coins4");
    }

    [Fact]
    public void SpinSpendsASpinAndTheGoldSectorItStopsOnPaysItsGold()
    {
        using (var game = GameSession.Start())
        {
            // A player past the first tutorial, who collects each spin's reward.
            GameSession.CompleteFirstTutorial();
            LobbyScene();
            Transform content = null;
            game.Lobby((root, frames) =>
            {
                content = GameSession.Node("Content", GameSession.Node("RouletteForm", root).transform).transform;
                var wheel = GameSession.Node("Roulette", content).transform;
                GameSession.Node("StartBtn", content, typeof(Button), typeof(RedButtonOnDownController));
                var sectors = GameSession.Node("SectorPanel", wheel).transform;
                var smooth = GameSession.Node("SmoothSectorPanel", wheel, typeof(FadeSpriteEffect)).transform;
                for (int i = 0; i < 12; i++)
                {
                    GameSession.Node("sec_" + i, sectors);
                    GameSession.Node("sec_" + i, smooth, typeof(Image));
                }
                GameSession.Node("SpinsBonusText", content, typeof(TextMeshProUGUI), typeof(TimerController), typeof(VertexAttributeUIModifier));
                GameSession.Node("SpinsBonusTextInfinity", content, typeof(TextMeshProUGUI), typeof(TimerController), typeof(VertexAttributeUIModifier));
                GameSession.Node("SpinsBonusTextExtra", content, typeof(TextMeshProUGUI), typeof(VertexAttributeUIModifier));
                GameSession.Node("Paws", content, typeof(ScaleControlEffect));
                GameSession.Nodes(content, typeof(FadeSpriteEffect), "WindEffect", "HighlightBtn", "HighlightMiddleBtn", "ButtonDragonIcon");
                GameSession.Nodes(content, null, "AutoSpinEffectHolder", "GoldEffectHolder", "CenterArrow", "SpinsPanel");
                GameSession.Node("BottleClicker", content, typeof(Button));

                var sector = GameSession.Node("RouletteSectorFrame", frames).transform;
                GameSession.Nodes(sector, typeof(TextMeshProUGUI), "TitleText", "PercentText");
                GameSession.Node("Icon", sector, typeof(Image));

                var autoSpin = GameSession.Node("RouletteAutoSpinFrame", frames).transform;
                GameSession.Node("ContentHolder", autoSpin, typeof(ScaleControlEffect), typeof(FadeSpriteEffect));
                GameSession.Nodes(autoSpin, typeof(MoveControlEffect), "LeftHolder", "RightHolder");

                var spinBar = GameSession.Node("SpinBarFrame", frames).transform;
                GameSession.Nodes(spinBar, typeof(Image), "CropPanel", "SpinsBarHot");
                GameSession.Nodes(spinBar, null, "CropCenter", "SpinsBarEdge");
                GameSession.Node("FrostImage", spinBar, typeof(FadeSpriteEffect));
                GameSession.Node("SpinsBarCold", spinBar, typeof(Image), typeof(FadeSpriteEffect));
                GameSession.Node("CountText", spinBar, typeof(TextMeshProUGUI));
            });
            var roulette = (RouletteForm)game.Forms.Get(FormType.RouletteForm);
            var count = content.Find("SpinsPanel").GetComponentsInChildren<TextMeshProUGUI>(true).Single(t => t.name == "CountText");
            roulette.Show();
            Assert.True(EngineLoop.RunUntil(() => count.text == "50/50", 5f));

            content.Find("StartBtn").GetComponent<Button>().onClick.Invoke();

            // The wheel turns until the server's sector, stops on it, collects the reward and
            // plays the coins.
            Assert.True(EngineLoop.RunUntil(() => count.text == "49/50", 5f));
            Assert.True(EngineLoop.RunUntil(() => game.Forms.Gold == 6000 && !roulette.IsInAnimation, 30f));
            Assert.Equal(150f, content.Find("Roulette").localRotation.eulerAngles.z, 1);
            Assert.Equal(new[] { "rotate", "getroulettereward" }, game.Server.Received.Where(c => c == "rotate" || c == "getroulettereward"));
            Assert.Equal(49, game.Forms.Spins);
        }
    }
}
