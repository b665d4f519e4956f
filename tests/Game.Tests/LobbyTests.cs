using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The lobby's message boxes and what is shown in them: rewarded ads, the special event and a
/// dialog closed by the device's back key, each on a small lobby built here, with the server
/// stand-in answering.
/// </summary>
public class LobbyTests
{
    /// <summary>
    /// The objects a message box looks up; its pages are cloned under its FrameRoot.
    /// </summary>
    private static void MessageBox(string name, Transform root)
    {
        var box = GameSession.Node(name, root).transform;
        GameSession.Node("closeClicker", box, typeof(Button));
        GameSession.Node("CloseButton", GameSession.Node("CloseButtonHolder", box).transform, typeof(Button), typeof(ScaleControlEffect));
        GameSession.Node("Backs", box, typeof(FadeSpriteEffect));
        var content = GameSession.Node("Content", box, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform;
        GameSession.Node("BaseImage", content, typeof(Image));
        GameSession.Node("FrameRoot", content);
    }

    private static T Find<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    /// <summary>
    /// The free-spin box shows the views the lobby's ads info leaves; watching a video through
    /// AdsManager asks the lobby for the reward, which the notice shows and the spins count.
    /// </summary>
    [Fact]
    public void WatchedVideoGivesTheSpinsTheNoticeShows()
    {
        using (var game = GameSession.Start())
        {
            game.Lobby((root, frames) =>
            {
                GameSession.SettingsMenu(root);
                MessageBox("MessageBox", root);
                MessageBox("MessageBoxSmall", root);
                var notify = GameSession.Node("Content", GameSession.Node("NotifyForm", root).transform).transform;
                GameSession.Node("RewardText", notify, typeof(TextMeshProUGUI));
                GameSession.Node("CloseButton", notify, typeof(Button));

                var frame = GameSession.Node("FreeSpinFrame", frames).transform;
                GameSession.Node("GetSpinButton", frame, typeof(Button), typeof(ScaleControlEffect));
                GameSession.Node("TimerText", frame, typeof(TextMeshProUGUI), typeof(TimerController));
                foreach (var text in new[] { "MessageText", "ButtonText", "AdsLeftText", "SpinAmountText", "GoldAmountText" })
                    GameSession.Node(text, frame, typeof(TextMeshProUGUI));
                GameSession.Node("SpinImage", frame, typeof(Image));
                var bonus = GameSession.Node("BonusPanel", frame).transform;
                GameSession.Node("BonusText", bonus, typeof(TextMeshProUGUI));
                GameSession.Node("BonusImage", bonus, typeof(Image));
            });
            game.Forms.OpenMessageBox(MessageBoxType.FreeSpinFrame);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("FreeSpinFrame(Clone)") != null && GameObject.Find("FreeSpinFrame(Clone)").activeInHierarchy, 2));
            Assert.Equal("x5", Find<TextMeshProUGUI>("SpinAmountText").text);
            Assert.Equal("Views left: 3", Find<TextMeshProUGUI>("AdsLeftText").text);

            Find<Button>("GetSpinButton").onClick.Invoke();
            game.RunUntilReceived("getviewadsreward");

            Assert.Equal(55, game.Forms.Spins);
            Assert.True(GameObject.Find("NotifyForm").transform.Find("Content").gameObject.activeSelf);
            Assert.Equal("5 spins", Find<TextMeshProUGUI>("RewardText").text);
        }
    }

    /// <summary>
    /// After a boss attack the roulette opens the evil dragon's tip; the next tip, opened in the
    /// same box, shows its own text and button.
    /// </summary>
    [Fact]
    public void EachEvilDragonTipShowsItsOwnText()
    {
        using (var game = GameSession.Start())
        {
            game.Lobby((root, frames) =>
            {
                GameSession.SettingsMenu(root);
                MessageBox("MessageBox", root);
                MessageBox("MessageBoxSmall", root);
                var frame = GameSession.Node("MainEnemyDragonFrame", frames).transform;
                GameSession.Node("bigImage", frame, typeof(Image), typeof(UrlImageLoader));
                GameSession.Node("LoadingIndicator", frame, typeof(MoveControlEffect));
                GameSession.Node("btnCollections", frame, typeof(Button), typeof(ScaleControlEffect));
                GameSession.Node("buttonText", frame, typeof(TextMeshProUGUI));
                GameSession.Node("infoText", frame, typeof(TextMeshProUGUI));
            });
            GameSession.CompleteFirstTutorial();
            var localization = LocalizationManager.Instance;

            game.Forms.OpenMessageBox(MessageBoxType.MainEnemyFrame, "evil_dragon_0", "main_enemy_collections", "main_enemy_info_1", MainEnemyInfoState.EnemyDestroyBuilding);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("btnCollections") != null, 3));
            Assert.Equal(localization.Translate("main_enemy_info_1"), Find<TextMeshProUGUI>("infoText").text);
            game.Forms.HideMessageBox();
            Assert.True(EngineLoop.RunUntil(() => !game.Forms.IsMessageBoxOpen(), 2));

            game.Forms.OpenMessageBox(MessageBoxType.MainEnemyFrame, "evil_dragon_2", "main_enemy_celebrate", "main_enemy_info_3", MainEnemyInfoState.GoodDragonWin);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("btnCollections") != null, 3));
            Assert.Equal(localization.Translate("main_enemy_info_3"), Find<TextMeshProUGUI>("infoText").text);
            Assert.Equal(localization.Translate("main_enemy_celebrate"), Find<TextMeshProUGUI>("buttonText").text);
        }
    }

    /// <summary>
    /// The Halloween box lists the event's prize tiers from the lobby's event info; joining the
    /// event through its button makes it active, so the box then offers the results.
    /// </summary>
    [Fact]
    public void JoiningTheSpecialEventTurnsTheBoxToResults()
    {
        using (var game = GameSession.Start())
        {
            game.Lobby((root, frames) =>
            {
                GameSession.SettingsMenu(root);
                MessageBox("MessageBox", root);
                MessageBox("MessageBoxSmall", root);

                var frame = GameSession.Node("HalloweenFrame", frames).transform;
                GameSession.Node("imgHalloween", frame, typeof(Image), typeof(UrlImageLoader));
                GameSession.Node("Loading", frame);
                GameSession.Node("LoadingIndicator", frame, typeof(RotateControlEffect));
                GameSession.Node("InfoText", frame, typeof(TextMeshProUGUI));
                GameSession.Node("ResultButton", frame, typeof(Button), typeof(ScaleControlEffect));
                GameSession.Node("ResultButtonText", frame, typeof(TextMeshProUGUI));
                GameSession.Node("ItemsRoot", frame, typeof(GridLayoutGroup));

                var prize = GameSession.Node("HalloweenPrizeFrame", frames).transform;
                foreach (var panel in new[] { "Content", "PrizePanel", "AdditionalPrizePanel", "CheckMarkIcon" })
                    GameSession.Node(panel, prize);
                foreach (var text in new[] { "ProgressText", "PrizeText", "AdditionalPrizeText" })
                    GameSession.Node(text, prize, typeof(TextMeshProUGUI));
                foreach (var icon in new[] { "PrizeIcon", "AdditionalPrizeIcon" })
                    GameSession.Node(icon, prize, typeof(Image));
            });
            // A player past the first tutorial, for whom the large boxes open, looking at the island:
            // a large box hides and shows the panels of the place the lobby's camera is at.
            GameSession.CompleteFirstTutorial();
            GameSession.LobbyCamera().MoveTo(CameraPositions.Island);
            var localization = LocalizationManager.Instance;

            game.Forms.OpenMessageBox(MessageBoxType.Halloween);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("ResultButton") != null, 3));
            var button = Find<Button>("ResultButton");
            var buttonText = Find<TextMeshProUGUI>("ResultButtonText");
            Assert.Equal(localization.Translate("participate"), buttonText.text);
            var tiers = GameObject.Find("ItemsRoot").transform;
            Assert.Equal("0/30", tiers.GetChild(0).Find("ProgressText").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("30", tiers.GetChild(4).Find("PrizeText").GetComponent<TextMeshProUGUI>().text);

            button.onClick.Invoke();
            game.RunUntilReceived("subscribeOnEvent");
            Assert.True(EngineLoop.RunUntil(() => !game.Forms.IsMessageBoxOpen(), 2));

            game.Forms.OpenMessageBox(MessageBoxType.Halloween);
            Assert.True(EngineLoop.RunUntil(() => button.gameObject.activeInHierarchy, 3));
            Assert.Equal(localization.Translate("results"), buttonText.text);
        }
    }

    /// <summary>
    /// A yes/no dialog in the small box shows its question; the device's back key closes it, and
    /// the dialog then runs its decline action.
    /// </summary>
    [Fact]
    public void BackKeyClosesTheDialogAsADecline()
    {
        using (var game = GameSession.Start())
        {
            game.Lobby((root, frames) =>
            {
                root.gameObject.AddComponent<AndroidBackButton>();
                GameSession.SettingsMenu(root);
                MessageBox("MessageBox", root);
                MessageBox("MessageBoxSmall", root);

                var frame = GameSession.Node("DialogFrame", frames).transform;
                GameSession.Node("YesButton", frame, typeof(Button));
                GameSession.Node("NoButton", frame, typeof(Button));
                GameSession.Node("TitleText", frame, typeof(TextMeshProUGUI));
                GameSession.Node("BodyText", frame, typeof(TextMeshProUGUI));
            });
            string answer = null;

            game.Forms.OpenDialogBox("Notices", "Turn the notices on?", () => answer = "yes", () => answer = "no");
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("DialogFrame(Clone)") != null, 2));
            var dialog = GameObject.Find("DialogFrame(Clone)");
            Assert.Equal("Turn the notices on?", Find<TextMeshProUGUI>("BodyText").text);

            Input.PressKey(KeyCode.Escape);

            Assert.True(EngineLoop.RunUntil(() => answer != null, 2));
            Assert.Equal("no", answer);
            Assert.False(dialog.activeInHierarchy);
        }
    }
}
