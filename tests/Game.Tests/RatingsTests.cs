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
    private static GameObject Node(string name, Transform parent, params Type[] components)
    {
        return GameSession.Node(name, parent, components);
    }

    private static string Text(Transform parent, string name)
    {
        return parent.FindTransformByName(name).GetComponent<TextMeshProUGUI>().text;
    }

    /// <summary>
    /// The registration page of the message box: the join button, the banner and the three cups'
    /// places and prizes.
    /// </summary>
    private static void RegistrationFrame(Transform frames)
    {
        var frame = Node("TournamentsRegistrationFrame", frames).transform;
        Node("tournamentButtonText", Node("tournamentButton", frame, typeof(Button), typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
        Node("imgBackground", frame, typeof(Image), typeof(UrlImageLoader));
        Node("LoadingIndicator", Node("Loading", frame).transform, typeof(MoveControlEffect));
        Node("vikingText", frame, typeof(TextMeshProUGUI));
        Node("timerText", frame, typeof(TextMeshProUGUI));
        Node("vikingIcon", frame, typeof(Image));
        Node("timerIcon", frame, typeof(Image));
        foreach (var cup in new[] { "GoldPanel", "SilverPanel", "BronzePanel" })
        {
            var panel = Node(cup, frame).transform;
            Node("Place", panel, typeof(TextMeshProUGUI));
            foreach (var prize in new[] { "Prize1", "Prize2" })
            {
                var slot = Node(prize, panel).transform;
                Node("Icon", slot, typeof(Image));
                Node("ValueText", slot, typeof(TextMeshProUGUI));
                Node("GoldText", slot, typeof(TextMeshProUGUI));
            }
        }
    }

    /// <summary>
    /// The tournament table: its switches, the list and its row, and the panel of a tournament
    /// still gathering its players.
    /// </summary>
    private static Transform TournamentsForm(Transform root, Transform frames)
    {
        var row = Node("TournamentsFrame", frames).transform;
        foreach (var text in new[] { "lblName", "lblScore", "lblPosition", "goldScore", "silverScore", "bronzeScore" })
            Node(text, row, typeof(TextMeshProUGUI));
        foreach (var image in new[] { "imgMedal", "imgCup", "dragonCoin", "princessCoin" })
            Node(image, row, typeof(Image));
        foreach (var panel in new[] { "AvatarRoot", "NowPanel", "TotalPanel", "Content" })
            Node(panel, row);

        var content = Node("Content", Node("TournamentsForm", root).transform).transform;
        Node("CloseButton", content, typeof(Button));
        Node("TopToggle", content, typeof(Toggle));
        Node("NowToggle", content, typeof(Toggle));
        Node("RibbonText", content, typeof(TextMeshProUGUI));
        Node("RatingItemsRoot", Node("RatingItemsScroll", content, typeof(ScrollRect)).transform, typeof(GridLayoutGroup));
        Node("NoItemsText", content);
        var info = Node("TournamentInfoPanel", content).transform;
        foreach (var text in new[] { "InfoText", "NeedMoarPeopleText", "EngagedCountText", "TimerText" })
            Node(text, info, typeof(TextMeshProUGUI));
        Node("EngagedCountPanel", info, typeof(ContentAligner));
        Node("TimerPanel", content, typeof(ContentAligner));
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
                ProfileSettingsTests.LobbyScene(root, frames);
                table = TournamentsForm(root, frames);
                RegistrationFrame(frames);
            });
            // What the menu's tournaments entry opens once the player has a second island.
            forms.OpenMessageBox(MessageBoxType.TournamentsRegistration);

            // The page asks for the tournament being gathered and shows it once its banner is in.
            var page = GameObject.Find("MessageBox").transform.FindTransformByName("TournamentsRegistrationFrame(Clone)");
            var join = page.FindTransformByName("tournamentButton");
            Assert.True(EngineLoop.RunUntil(() => join.gameObject.activeInHierarchy, 5));
            Assert.Equal("0/10", Text(page, "vikingText"));
            Assert.Equal("2...3", Text(page.FindTransformByName("SilverPanel"), "Place"));
            Assert.Equal("Participate", Text(page, "tournamentButtonText"));

            join.GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("engageTournament");

            Assert.True(forms.IsEngagedInTournament);
            Assert.True(EngineLoop.RunUntil(() => forms.IsTournamentFormOpen(), 5));
            Assert.Equal("1/10", Text(table, "EngagedCountText"));
            Assert.Equal("9 more players needed to start", Text(table, "NeedMoarPeopleText"));
            // Until it starts, the table shows the overall standings from the rating server: the player, first.
            var rows = table.FindTransformByName("RatingItemsRoot").Cast<Transform>().Where(row => row.gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { "1" }, rows.Select(row => Text(row, "lblPosition")));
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
                ProfileSettingsTests.LobbyScene(root, frames);
                var content = Node("Content", Node("SpecialEventRatingForm", root).transform).transform;
                Node("CloseButton", content, typeof(Button));
                Node("AllRatingToggle", content, typeof(Toggle));
                Node("FriendsRatingToggle", content, typeof(Toggle));
                Node("RibbonText", content, typeof(TextMeshProUGUI));
                list = Node("RatingItemsRoot", Node("RatingItemsScroll", content, typeof(ScrollRect)).transform, typeof(GridLayoutGroup)).transform;

                var row = Node("RatingFrame", frames).transform;
                foreach (var text in new[] { "lblName", "lblScore", "lblPosition" })
                    Node(text, row, typeof(TextMeshProUGUI));
                Node("dragonCoin", row, typeof(Image));
                Node("princessCoin", row, typeof(Image));
                Node("AvatarRoot", row);
            });

            // The lobby's event button asks the rating server again; once it has answered, the
            // event's rating is opened.
            SpecialEventRatingManager.Instance.RefreshData();
            Assert.True(EngineLoop.RunUntil(() => SpecialEventRatingManager.Instance.GetRatings(RatingType.Total).Count == 2, 5));
            forms.HideSceneForms(FormType.SpecialEventRatingForm);

            Func<Transform[]> rows = () => list.Cast<Transform>().Where(row => row.gameObject.activeSelf).ToArray();
            Assert.True(EngineLoop.RunUntil(() => rows().Length == 2, 5));
            // The player, still unnamed, has the progress the client knows of.
            Assert.Equal(new[] { "Ann", "" }, rows().Select(row => Text(row, "lblName")));
            Assert.Equal(new[] { "5", "0" }, rows().Select(row => Text(row, "lblScore")));
            Assert.Equal(new[] { "1", "2" }, rows().Select(row => Text(row, "lblPosition")));
        }
    }
}
