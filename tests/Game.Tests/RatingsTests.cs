using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tournaments and the special event's rating, through the lobby server's and the rating server's
/// stand-ins.
/// </summary>
public class RatingsTests
{
    /// <summary>
    /// The registration page of the message box: the join button, the banner and the three cups'
    /// places and prizes.
    /// </summary>
    private static void RegistrationFrame(Transform frames)
    {
        var frame = GameSession.Node("TournamentsRegistrationFrame", frames).transform;
        GameSession.Node("tournamentButtonText", GameSession.Node("tournamentButton", frame, typeof(Button), typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
        GameSession.Node("imgBackground", frame, typeof(Image), typeof(UrlImageLoader));
        GameSession.Node("LoadingIndicator", GameSession.Node("Loading", frame).transform, typeof(MoveControlEffect));
        GameSession.Node("vikingText", frame, typeof(TextMeshProUGUI));
        GameSession.Node("timerText", frame, typeof(TextMeshProUGUI));
        GameSession.Node("vikingIcon", frame, typeof(Image));
        GameSession.Node("timerIcon", frame, typeof(Image));
        foreach (var cup in new[] { "GoldPanel", "SilverPanel", "BronzePanel" })
        {
            var panel = GameSession.Node(cup, frame).transform;
            GameSession.Node("Place", panel, typeof(TextMeshProUGUI));
            foreach (var prize in new[] { "Prize1", "Prize2" })
            {
                var slot = GameSession.Node(prize, panel).transform;
                GameSession.Node("Icon", slot, typeof(Image));
                GameSession.Node("ValueText", slot, typeof(TextMeshProUGUI));
                GameSession.Node("GoldText", slot, typeof(TextMeshProUGUI));
            }
        }
    }

    /// <summary>
    /// The tournament table: its switches, the list and its row, and the panel of a tournament
    /// still gathering its players.
    /// </summary>
    private static Transform TournamentsForm(Transform root, Transform frames)
    {
        var row = GameSession.Node("TournamentsFrame", frames).transform;
        foreach (var text in new[] { "lblName", "lblScore", "lblPosition", "goldScore", "silverScore", "bronzeScore" })
            GameSession.Node(text, row, typeof(TextMeshProUGUI));
        foreach (var image in new[] { "imgMedal", "imgCup", "dragonCoin", "princessCoin" })
            GameSession.Node(image, row, typeof(Image));
        foreach (var panel in new[] { "AvatarRoot", "NowPanel", "TotalPanel", "Content" })
            GameSession.Node(panel, row);

        var content = GameSession.Node("Content", GameSession.Node("TournamentsForm", root).transform).transform;
        GameSession.Node("CloseButton", content, typeof(Button));
        GameSession.Node("TopToggle", content, typeof(Toggle));
        GameSession.Node("NowToggle", content, typeof(Toggle));
        GameSession.Node("RibbonText", content, typeof(TextMeshProUGUI));
        GameSession.Node("RatingItemsRoot", GameSession.Node("RatingItemsScroll", content, typeof(ScrollRect)).transform, typeof(GridLayoutGroup));
        GameSession.Node("NoItemsText", content);
        var info = GameSession.Node("TournamentInfoPanel", content).transform;
        foreach (var text in new[] { "InfoText", "NeedMoarPeopleText", "EngagedCountText", "TimerText" })
            GameSession.Node(text, info, typeof(TextMeshProUGUI));
        GameSession.Node("EngagedCountPanel", info, typeof(ContentAligner));
        GameSession.Node("TimerPanel", content, typeof(ContentAligner));
        return content;
    }

    [Fact]
    public void JoiningATournamentFromItsRegistrationOpensTheTableWithThePlayerCounted()
    {
        using (var game = GameSession.Start())
        {
            Transform table = null;
            var forms = game.Lobby((root, frames) =>
            {
                GameSession.MessageBoxLobby(root, frames);
                table = TournamentsForm(root, frames);
                RegistrationFrame(frames);
            });
            // What the menu's tournaments entry opens once the player has a second island.
            forms.OpenMessageBox(MessageBoxType.TournamentsRegistration);

            // The page asks for the tournament being gathered and shows it once its banner is in.
            var page = GameObject.Find("MessageBox").transform.FindTransformByName("TournamentsRegistrationFrame(Clone)");
            var join = page.FindTransformByName("tournamentButton");
            Assert.True(EngineLoop.RunUntil(() => join.gameObject.activeInHierarchy, 5));
            Assert.Equal("0/10", GameSession.Text(page, "vikingText"));
            Assert.Equal("2...3", GameSession.Text(page.FindTransformByName("SilverPanel"), "Place"));
            Assert.Equal("Participate", GameSession.Text(page, "tournamentButtonText"));

            join.GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("engageTournament");

            Assert.True(forms.IsEngagedInTournament);
            Assert.True(EngineLoop.RunUntil(() => forms.IsTournamentFormOpen(), 5));
            Assert.Equal("1/10", GameSession.Text(table, "EngagedCountText"));
            Assert.Equal("9 more players needed to start", GameSession.Text(table, "NeedMoarPeopleText"));
            // Until it starts, the table shows the overall standings from the rating server: the player, first.
            var rows = table.FindTransformByName("RatingItemsRoot").Cast<Transform>().Where(row => row.gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { "1" }, rows.Select(row => GameSession.Text(row, "lblPosition")));
        }
    }

    [Fact]
    public void SpecialEventRatingListsTheEventsPlayersByProgressFromTheRatingServer()
    {
        using (var game = GameSession.Start())
        {
            // Another player in the event, further on than the player.
            game.Server.Players["ann-device"] = new GameServer.Player("ann-device", 2) { Name = "Ann", EventProgress = 5 };
            Transform list = null;
            var forms = game.Lobby((root, frames) =>
            {
                GameSession.MessageBoxLobby(root, frames);
                list = GameSession.RatingForm("SpecialEventRatingForm", root, frames);
            });

            // The lobby's event button asks the rating server again; once it has answered, the
            // event's rating is opened.
            SpecialEventRatingManager.Instance.RefreshData();
            Assert.True(EngineLoop.RunUntil(() => SpecialEventRatingManager.Instance.GetRatings(RatingType.Total).Count == 2, 5));
            forms.HideSceneForms(FormType.SpecialEventRatingForm);

            Func<Transform[]> rows = () => list.Cast<Transform>().Where(row => row.gameObject.activeSelf).ToArray();
            Assert.True(EngineLoop.RunUntil(() => rows().Length == 2, 5));
            // The player, still unnamed, has the progress the client knows of.
            Assert.Equal(new[] { "Ann", "" }, rows().Select(row => GameSession.Text(row, "lblName")));
            Assert.Equal(new[] { "5", "0" }, rows().Select(row => GameSession.Text(row, "lblScore")));
            Assert.Equal(new[] { "1", "2" }, rows().Select(row => GameSession.Text(row, "lblPosition")));
        }
    }

    [Fact]
    public void TheRatingsFriendsTabListsTheFacebookFriendsPlayersWithThePlayer()
    {
        using (var game = GameSession.Start())
        {
            // Dana, a Facebook friend of the player's, plays here; Gil, who plays better, is no friend.
            game.Server.Players["dana-device"] = new GameServer.Player("dana-device", 2) { Name = "Dana", Level = 7, FacebookId = Facebook.Unity.FB.LocalUserFriends.Keys.First() };
            game.Server.Players["gil-device"] = new GameServer.Player("gil-device", 3) { Name = "Gil", Level = 9 };
            game.ConnectFacebook();
            Transform list = null;
            var forms = game.Lobby((root, frames) =>
            {
                GameSession.MessageBoxLobby(root, frames);
                list = GameSession.RatingForm("RatingForm", root, frames);
            });

            // What the menu's leaderboards entry does: the form opens on everyone's rating. The
            // friends' tab then shows the friends' list the rating server answered when the game
            // was entered.
            forms.HideSceneForms(FormType.RatingForm);
            Func<Transform[]> rows = () => list.Cast<Transform>().Where(row => row.gameObject.activeSelf).ToArray();
            Assert.True(EngineLoop.RunUntil(() => rows().Length == 3, 5));
            GameObject.Find("FriendsRatingToggle").GetComponent<Toggle>().isOn = true;
            Assert.True(EngineLoop.RunUntil(() => rows().Length == 2, 5));
            Assert.Equal(new[] { "Dana", "" }, rows().Select(row => GameSession.Text(row, "lblName")));
            Assert.Equal(new[] { "7", "1" }, rows().Select(row => GameSession.Text(row, "lblScore")));
        }
    }
}
