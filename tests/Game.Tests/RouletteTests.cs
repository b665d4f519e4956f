using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RouletteTests
{
    /// <summary>The effects the roulette plays.</summary>
    internal static readonly string[] Effects = { "spin_coin_fly", "spin2", "coins1", "coins2", "coins3", "coins4" };

    [Fact]
    public void SpinSpendsASpinAndTheGoldSectorItStopsOnPaysItsGold()
    {
        using (var game = GameSession.Start())
        {
            // A player past the first tutorial, who collects each spin's reward.
            GameSession.CompleteFirstTutorial();
            GameSession.LobbyScene(Effects);
            Transform content = null;
            game.Lobby((root, frames) => content = GameSession.RouletteForm(root, frames));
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

    /// <summary>
    /// The last spin spent, the next press of the start button opens the out-of-spins box in the
    /// small message box, with the spins on offer.
    /// </summary>
    [Fact]
    public void SpendingTheLastSpinOpensTheOutOfSpinsBox()
    {
        using (var game = GameSession.Start())
        {
            GameSession.CompleteFirstTutorial();
            GameSession.LobbyScene(Effects);
            Transform content = null;
            game.Lobby((root, frames) =>
            {
                content = GameSession.RouletteForm(root, frames);
                GameSession.MessageBoxForm("MessageBox", root);
                GameSession.MessageBoxForm("MessageBoxSmall", root);
                GameSession.Node("AvatarRoot", GameSession.SettingsMenu(root));
                GameSession.Node("AvatarFrame", frames);
                var frame = GameSession.Node("OutOfSpinsFrame", frames).transform;
                GameSession.Nodes(frame, typeof(TextMeshProUGUI), "offerText", "TitleText", "spinsText", "buyButtonText");
                GameSession.Node("TimerText", frame, typeof(TextMeshProUGUI), typeof(TimerController));
                GameSession.Node("BuyButton", frame, typeof(Button));
                GameSession.Node("LimitOffer", frame, typeof(Animator));
            });
            GameSession.DropFormsNotInScene(game.Forms);
            // The player has one spin left, which the roulette shows once it opens.
            game.Player().Spins = 1;
            var roulette = (RouletteForm)game.Forms.Get(FormType.RouletteForm);
            var count = content.Find("SpinsPanel").GetComponentsInChildren<TextMeshProUGUI>(true).Single(t => t.name == "CountText");
            roulette.Show();
            Assert.True(EngineLoop.RunUntil(() => count.text == "1/50", 5f));
            var start = content.Find("StartBtn").GetComponent<Button>();
            start.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => count.text == "0/50" && !roulette.IsInAnimation, 30f));

            start.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("OutOfSpinsFrame(Clone)") != null, 2f));
            Assert.Equal("+100", GameObject.Find("spinsText").GetComponent<TextMeshProUGUI>().text);
        }
    }
}
