using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// The spin and gold shop lists the lobby's payment points for the open tab; a tapped pack goes
    /// to the store, whose answer here is unpaid, so the purchase fails and the spins stay.
    /// </summary>
    [Fact]
    public void TheShopListsThePaymentPointsOfEachTabAndABuyAnsweredUnpaidGivesNothing()
    {
        using (var game = GameSession.Start())
        {
            Transform tiles = null;
            Transform content = null;
            game.Lobby((root, frames) =>
            {
                content = GameSession.Node("Content", GameSession.Node("SpinGoldShop", root, typeof(TimerController)).transform).transform;
                GameSession.Node("GoldToggle", content, typeof(Toggle));
                GameSession.Node("SpinToggle", content, typeof(Toggle));
                GameSession.Node("ValueText", content, typeof(TextMeshProUGUI));
                tiles = GameSession.Node("ShopItemsRoot", content).transform;

                var tile = GameSession.Node("ShopItemFrame", frames).transform;
                GameSession.Node("PriceText", GameSession.Node("BuyButton", tile, typeof(Button)).transform, typeof(TextMeshProUGUI));
                GameSession.Node("Content", tile, typeof(Image));
                GameSession.Node("DiscountRibbonText", GameSession.Node("DiscountRibbon", tile, typeof(Image)).transform, typeof(TextMeshProUGUI));
                GameSession.Node("ItemIcon", tile, typeof(Image));
                GameSession.Node("SpecialLineText", GameSession.Node("SpecialLine", tile, typeof(Image)).transform, typeof(TextMeshProUGUI));
                GameSession.Node("SpecialLineEggText", GameSession.Node("SpecialLineEgg", tile, typeof(Image)).transform, typeof(TextMeshProUGUI));
                GameSession.Node("ValueText", tile, typeof(TextMeshProUGUI));
            });
            var failed = false;
            game.Forms.InAppManager.OnPurchaseFailed += () => failed = true;

            game.Forms.ShowSpinGoldShop();
            Assert.Equal("1,000", content.Find("ValueText").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(new[] { "5,000 $", "30,000 $", "100,000 $" }, Shown(tiles));
            Assert.EndsWith("0.99 USD", tiles.GetChild(0).Find("BuyButton/PriceText").GetComponent<TextMeshProUGUI>().text);

            content.Find("SpinToggle").GetComponent<Toggle>().isOn = true;
            Assert.Equal("50", content.Find("ValueText").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(2, Shown(tiles).Length);

            tiles.GetChild(1).Find("BuyButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => failed, 2f));
            EngineLoop.Run(1f);
            Assert.Equal(50, game.Forms.Spins);
            Assert.Equal(1000, game.Forms.Gold);
        }
    }

    /// <summary>
    /// A player past the first tutorial, who like every player here hasn't bought the starter pack,
    /// is offered it in the sale box that the login's answer asks for, which opens once the lobby is
    /// entered; the buy goes to the store, whose answer here is unpaid, so nothing is granted.
    /// </summary>
    [Fact]
    public void TheStarterPackIsOfferedAfterLoginAndItsBuyIsAnsweredUnpaid()
    {
        using (var game = GameSession.Start())
        {
            game.Player().Name = "Ann";
            game.Player().DataSaved = true;
            // The next login, as the game's restart makes it: its ppoints answer comes before the
            // lobby's scenes are loaded.
            StartGameManager.Instance.Restart();
            var failed = false;
            game.Forms.InAppManager.OnPurchaseFailed += () => failed = true;
            LobbyManager.Instance.Start(LoginManager.Instance.Login);
            game.RunUntilReceived("ppoints");

            // Then the lobby's scenes and the GUI items' sprites are in (the engine's part), and
            // the lobby is entered.
            GameSession.LobbyScene();
            game.Lobby((root, frames) =>
            {
                GameSession.MessageBoxLobby(root, frames);
                var sale = GameSession.Node("SaleFrame", frames).transform;
                GameSession.Node("imgSale", sale, typeof(Image), typeof(UrlImageLoader));
                GameSession.Node("LoadingIndicator", sale, typeof(MoveControlEffect));
                GameSession.Node("tryButtonText", GameSession.Node("btnBuyNow", sale, typeof(Button), typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
            });
            GameSession.LobbyItems(game.Forms);

            Transform buy = null;
            Assert.True(EngineLoop.RunUntil(() => (buy = GameObject.Find("MessageBox").transform.FindTransformByName("btnBuyNow")) != null && buy.gameObject.activeInHierarchy, 5f));
            Assert.Equal(MessageBoxType.Sale, ((MessageBox)game.Forms.Get(FormType.MessageBox)).MessageBoxType);
            buy.GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => failed, 2f));
            EngineLoop.Run(1f);
            Assert.Equal(1000, game.Forms.Gold);
        }
    }

    /// <summary>The value texts of the tiles on show.</summary>
    private static string[] Shown(Transform tiles)
    {
        return Enumerable.Range(0, tiles.childCount).Select(tiles.GetChild).Where(t => t.gameObject.activeSelf)
            .Select(t => t.Find("ValueText").GetComponent<TextMeshProUGUI>().text).ToArray();
    }
}
