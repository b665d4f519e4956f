using System;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Friends and presents, news and game bonuses, promo codes, collections and the rating and
/// community boxes, through the lobby's forms and the server stand-in.
/// </summary>
public class SocialTests
{
    /// <summary>The named frame as the message box shows it.</summary>
    private static Transform Frame(string box, string frame)
    {
        // Unity names an instantiated copy after its source with "(Clone)" appended, so this finds
        // the copy the box shows and not the template built under the frames root.
        return GameObject.Find(box).transform.FindTransformByName(frame + "(Clone)");
    }

    private static void Click(Transform parent, string button)
    {
        // Invoking the UnityEvent runs the button's listeners straight away, with no pointer input
        // and no frame passing.
        parent.FindTransformByName(button).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>Runs frames until the box shows the named frame with the named control on.</summary>
    private static Transform Shown(string box, string frame, string control)
    {
        // The frame may not exist yet on early frames, so the null check comes first and
        // short-circuits; activeInHierarchy also needs the frame and the box above the control to
        // be active, which activeSelf would not check.
        Assert.True(EngineLoop.RunUntil(() => Frame(box, frame) != null && Frame(box, frame).FindTransformByName(control).gameObject.activeInHierarchy, 5));
        // The lookup is done again so the caller gets the clone that was present when the wait
        // ended.
        return Frame(box, frame);
    }

    private static MessageBox Box(GameSession game, FormType type = FormType.MessageBox)
    {
        // Both the large and the small box come from FormManager under their own FormType; the
        // cast throws if the form for that type is not a MessageBox.
        return (MessageBox)game.Forms.Get(type);
    }

    /// <summary>Runs frames until the box has finished closing.</summary>
    private static bool Closed(GameSession game, FormType type = FormType.MessageBox)
    {
        // The box does not close within the click itself, so IsOpened is polled; the result is
        // false if the box is still open when RunUntil gives up, which is why callers assert on
        // it.
        return EngineLoop.RunUntil(() => !Box(game, type).IsOpened, 5);
    }

    /// <summary>
    /// The lobby with its camera, message boxes and settings menu, which the game expects at all
    /// times, and the objects the test builds; the player has finished the first tutorial, so the
    /// boxes open. The scene loading hands the camera on, as the test does here.
    /// </summary>
    private static void Lobby(GameSession game, Action<Transform, Transform> build)
    {
        // The camera, both message boxes and the settings menu are built before the test's own
        // objects, so every test gets them whatever its builder adds.
        game.Lobby((root, frames) =>
        {
            GameSession.LobbyCamera();
            GameSession.MessageBoxForm("MessageBox", root);
            GameSession.MessageBoxForm("MessageBoxSmall", root);
            SettingsForm(root, frames);
            build(root, frames);
        });
        // This runs after the lobby is built; before it the boxes would not open for a player
        // still in the first tutorial.
        GameSession.CompleteFirstTutorial();
    }

    [Fact]
    public void PresentListShowsTheFriendsByNameSendsThePresentAndLeadsToTheInvites()
    {
        using (var game = GameSession.Start())
        {
            game.Player().Friends.Add(new JsonObject { ["playername"] = "Cid", ["loginname"] = "7" });
            game.Player().Friends.Add(new JsonObject { ["playername"] = "Ann", ["loginname"] = "8" });
            Lobby(game, (root, frames) =>
            {
                var present = GameSession.Node("PresentListFrame", frames).transform;
                GameSession.Node("ItemsRoot", GameSession.Node("ItemsScroll", present, typeof(ScrollRect)).transform, typeof(GridLayoutGroup));
                var center = GameSession.Node("Center", present).transform;
                GameSession.Node("Text", center, typeof(TextMeshProUGUI));
                foreach (var icon in new[] { "GoldIcon", "SpinIcon", "ShieldAttackIcon", "ShieldSpinIcon", "ShieldGoldIcon", "EggIcon" })
                    GameSession.Node(icon, center);
                // PresentFrame is the row template for a friend; FriendInviteFrame below is a
                // separate row that has an InviteButton and no NameText.
                var row = GameSession.Node("PresentFrame", frames).transform;
                GameSession.Node("NameText", row, typeof(TextMeshProUGUI));
                GameSession.Node("spinCountText", row, typeof(TextMeshProUGUI));
                GameSession.Node("PresentButton", row, typeof(Button));
                GameSession.Node("AvatarPanel", row);
                GameSession.Node("InviteButton", GameSession.Node("FriendInviteFrame", frames).transform, typeof(Button));
                FriendListFrame(frames);
            });

            // The present a drop prize brought: the friends to give it to, by name.
            game.Forms.OpenMessageBox(MessageBoxType.PresentList, PresentType.Spins1);
            game.RunUntilReceived("getfriends");
            // The invite row has no NameText, so this filter leaves only the friend rows.
            var rows = GameSession.ActiveRows(Frame("MessageBox", "PresentListFrame").FindTransformByName("ItemsRoot")).Where(r => r.Find("NameText") != null).ToArray();
            Assert.Equal(new[] { "Ann", "Cid" }, rows.Select(r => GameSession.Text(r, "NameText")));
            Assert.Equal("+1", GameSession.Text(rows[0], "spinCountText"));

            Click(rows[0], "PresentButton");
            game.RunUntilReceived("givegift");
            // Sending the gift closes the box once givegift has been received.
            Assert.True(Closed(game));

            // The list's invite button leads to the friend list, which asks when invites pay again.
            game.Forms.OpenMessageBox(MessageBoxType.PresentList, PresentType.Spins1);
            game.RunUntilReceived("getfriends");
            // The one active row without NameText is the invite row, and its InviteButton switches
            // the box to the friend list.
            Click(GameSession.ActiveRows(Frame("MessageBox", "PresentListFrame").FindTransformByName("ItemsRoot")).First(r => r.Find("NameText") == null), "InviteButton");
            game.RunUntilReceived("invitetime");
            Assert.True(Box(game).IsOpened);
            Assert.Equal(MessageBoxType.FriendList, Box(game).MessageBoxType);
            // Of the friend list's panels, ContentStandart is the one with the list itself, as
            // opposed to ContentNoFriends, ContentSpinsCollect or ContentBackTomorrow.
            Assert.True(Frame("MessageBox", "FriendListFrame").Find("ContentStandart").gameObject.activeSelf);
        }
    }

    /// <summary>
    /// After the Facebook connect, the menu's invite entry opens the list of the friends who may be
    /// invited, all chosen; once they are invited, the spins for it are collected.
    /// </summary>
    [Fact]
    public void FriendsInvitedAfterTheFacebookConnectGiveTheirSpins()
    {
        using (var game = GameSession.Start())
        {
            // The connect comes before the lobby is built, so the invite entry has the Facebook
            // friends to list.
            game.ConnectFacebook();
            Lobby(game, (root, frames) =>
            {
                FriendListFrame(frames);
                var row = GameSession.Node("FriendFrame", frames).transform;
                GameSession.Node("NameText", row, typeof(TextMeshProUGUI));
                GameSession.Node("Toggle", row, typeof(Toggle));
            });

            Menu(SettingsMenuEnum.InviteFriends).GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("invitetime");
            var list = Shown("MessageBox", "FriendListFrame", "ContentStandart");
            // The rows show the invitable friends' names in the same order as
            // FB.LocalUserInvitableFriends.Values.
            Assert.Equal(Facebook.Unity.FB.LocalUserInvitableFriends.Values, GameSession.ActiveRows(list.FindTransformByName("ItemsRoot")).Select(r => GameSession.Text(r, "NameText")));

            Click(list, "InviteButton");
            // After the invite the frame switches to its collect panel, which may take frames, so
            // it is polled.
            Assert.True(EngineLoop.RunUntil(() => list.Find("ContentSpinsCollect").gameObject.activeSelf, 5));
            Click(list, "CollectButton");
            game.RunUntilReceived("invitespins");
            // The session starts with 50 spins (the failed promo code test still sees 50), so
            // collecting the invite spins adds 10: 50 becomes 60.
            Assert.Equal(60, game.Forms.Spins);
        }
    }

    /// <summary>The friend list's objects that its InitFormControls looks up: its four panels and their controls.</summary>
    private static void FriendListFrame(Transform frames)
    {
        // Every name below is matched by lookup exactly as spelled here; a renamed or missing
        // object breaks the friend list's lookups.
        var frame = GameSession.Node("FriendListFrame", frames).transform;
        var standard = GameSession.Node("ContentStandart", frame).transform;
        GameSession.Node("ItemsRoot", GameSession.Node("ItemsScroll", standard, typeof(ScrollRect)).transform, typeof(GridLayoutGroup));
        GameSession.Node("SearchField", standard, typeof(InputField));
        GameSession.Node("FriendInfo", standard, typeof(TextMeshProUGUI));
        GameSession.Node("InviteButton", standard, typeof(Button));
        foreach (var name in new[] { "Placeholder", "AllFriendSelected", "DeselectedFriends" })
            GameSession.Node(name, standard);
        GameSession.Node("ButtopText", GameSession.Node("SelectNoneButton", standard, typeof(Image), typeof(Button)).transform, typeof(TextMeshProUGUI));
        GameSession.Node("ContentNoFriends", frame);
        var collect = GameSession.Node("ContentSpinsCollect", frame).transform;
        GameSession.Node("CollectButton", collect, typeof(Button));
        GameSession.Node("GetSpinsText1", collect, typeof(TextMeshProUGUI));
        GameSession.Node("GetSpinsText2", collect, typeof(TextMeshProUGUI));
        GameSession.Node("OkButton", GameSession.Node("ContentBackTomorrow", frame).transform, typeof(Button));
        // FriendInfoTop carries a ProgressBar, with its text as a child.
        GameSession.Node("FriendInfoTopText", GameSession.Node("FriendInfoTop", frame, typeof(ProgressBar)).transform, typeof(TextMeshProUGUI));
        GameSession.Node("borderLine1", frame);
    }

    /// <summary>The scene selector's objects that its Init looks up; it answers the game bonuses.</summary>
    private static void SceneSelectorForm(Transform root)
    {
        // The form's root itself carries a TimerController.
        var form = GameSession.Node("SceneSelectorForm", root, typeof(TimerController)).transform;
        GameSession.Node("Content", form);
        foreach (var name in new[] { "DailyBonus", "CenterBox", "Backs", "ItemsRoot", "HideRoot" })
            GameSession.Node(name, form);
        // Ability carries a ScaleControlEffect, and its Light child a FadeSpriteEffect.
        var ability = GameSession.Node("Ability", form, typeof(ScaleControlEffect)).transform;
        GameSession.Node("IconHolder", ability);
        GameSession.Node("GroupButton", GameSession.Node("BaseButton", ability).transform, typeof(Button));
        GameSession.Node("Light", ability, typeof(FadeSpriteEffect));
    }

    /// <summary>The settings menu, whose entries open the news and the collections, and its entry template.</summary>
    private static void SettingsForm(Transform root, Transform frames)
    {
        // ButtonsPanel is left empty here; the menu fills it with copies of SettingsMenuFrame,
        // which Menu then finds among its children.
        var form = GameSession.Node("SettingsForm", root, typeof(SettingsFormController)).transform;
        GameSession.Node("Content", form);
        GameSession.Node("ButtonsPanel", form);
        var entry = GameSession.Node("SettingsMenuFrame", frames, typeof(Button)).transform;
        GameSession.Node("Title", entry, typeof(TextMeshProUGUI));
        GameSession.Node("NotificationText", GameSession.Node("Notification", entry).transform, typeof(TextMeshProUGUI));
    }

    /// <summary>The settings menu's entry of the given kind.</summary>
    private static Transform Menu(SettingsMenuEnum type)
    {
        // An entry's Title is the translation of "settings_menu_" followed by the enum's integer
        // value.
        var title = LocalizationManager.Instance.Translate("settings_menu_" + (int)type);
        // Single throws if no entry, or more than one, has that title, so each menu entry title
        // must be unique.
        return GameObject.Find("SettingsForm").transform.FindTransformByName("ButtonsPanel").Cast<Transform>().Single(e => GameSession.Text(e, "Title") == title);
    }

    [Fact]
    public void RevengeFromTheNewsSpendsAnAttackBonusOnTheAttacker()
    {
        using (var game = GameSession.Start())
        {
            // Event 2, sixty seconds ago, from Bob, whose loginname "9" identifies him to the
            // server.
            game.Player().News.Add(new JsonObject { ["lastevent"] = 2, ["eventtime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, ["profile"] = new JsonObject { ["playername"] = "Bob", ["loginname"] = "9" } });
            // One attack bonus: it shows as AttackCount 1 and becomes 0 once the revenge spends
            // it.
            game.Player().GameBonuses["attackCount"] = 1;
            Lobby(game, (root, frames) =>
            {
                // The player opens the news from the island.
                CameraBehaviour.Instance.MoveTo(CameraPositions.Island);
                SceneSelectorForm(root);
                GameSession.NewsForm(root, frames);
            });

            Menu(SettingsMenuEnum.News).GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("newsinfo");
            var rows = GameSession.ActiveRows(GameObject.Find("NewsForm").transform.FindTransformByName("NewsItemsRoot"));
            Assert.Single(rows);
            // The row for an attack offers revenge while the attacker has not been revenged yet.
            Assert.True(rows[0].Find("RevengeButton").gameObject.activeSelf);
            Assert.Equal(1, game.Forms.AttackCount);

            rows[0].Find("RevengeButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("applygamebonuses");
            Assert.Equal(0, game.Forms.AttackCount);

            // Once the lobby's panels are back, the news again: the attacker is revenged.
            Assert.True(EngineLoop.RunUntil(() => !game.Forms.IsFormAnimationActive(), 5));
            Menu(SettingsMenuEnum.News).GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("newsinfo");
            Assert.False(GameSession.ActiveRows(GameObject.Find("NewsForm").transform.FindTransformByName("NewsItemsRoot"))[0].Find("RevengeButton").gameObject.activeSelf);

            // Once the scene selector is disposed, a prize dropped by the server no longer reaches it.
            var errors = 0;
            // Only messages logged as LogType.Exception are counted; other log types leave the
            // count at zero.
            Application.LogCallback onLog = (message, stack, type) => errors += type == LogType.Exception ? 1 : 0;
            Application.logMessageReceived += onLog;
            game.Forms.Get(FormType.SceneSelectorForm).Dispose();
            // A dropprize message from the server, which the disposed scene selector no longer
            // answers.
            GameSession.Receive("[{\"dropprize\":{\"value\":1}}]");
            Application.logMessageReceived -= onLog;
            Assert.Equal(0, errors);
        }
    }

    /// <summary>The promo code box's frame: the code field and the OK button.</summary>
    private static void PromocodeFrame(Transform root, Transform frames)
    {
        // The root parameter is there so the method fits Lobby's builder delegate and can be
        // passed by name.
        var frame = GameSession.Node("PromocodeFrame", frames).transform;
        GameSession.Node("InputNameField", frame, typeof(InputField));
        GameSession.Node("Button", frame, typeof(Button));
    }

    private static void EnterPromocode(string code)
    {
        // The small box's frame must be shown with its button active before the code is typed.
        var frame = Shown("MessageBoxSmall", "PromocodeFrame", "Button");
        frame.FindTransformByName("InputNameField").GetComponent<InputField>().text = code;
        // The field's text is set directly and the button clicked, so the code is sent without any
        // typing.
        frame.FindTransformByName("Button").GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void PromocodeGivesItsSpinsAndClosesTheBox()
    {
        using (var game = GameSession.Start())
        {
            Lobby(game, PromocodeFrame);
            game.Forms.OpenMessageBox(MessageBoxType.Promocode);

            EnterPromocode("freespins");
            game.RunUntilReceived("promocode");

            // The starting 50 spins plus the code's 10 give 60.
            Assert.Equal(60, game.Forms.Spins);
            // The tutorial's parameter is the count, the translated "promo_spins" and a trailing
            // space, here "10 " + text + " ".
            Assert.Equal("10 " + LocalizationManager.Instance.Translate("promo_spins") + " ", TutorialManager.Instance.CustomStringParam);
            Assert.Equal(AdvancedTutorialStates.PromocodePrize, TutorialManager.Instance.LastAdvTutorialState);
            Assert.True(Closed(game, FormType.MessageBoxSmall));
        }
    }

    [Fact]
    public void AnEmptyPromocodeFailsAndTheBoxStaysOpen()
    {
        using (var game = GameSession.Start())
        {
            Lobby(game, PromocodeFrame);
            game.Forms.OpenMessageBox(MessageBoxType.Promocode);

            // The empty code is still sent: the test waits for the promocode command to reach the
            // server.
            EnterPromocode(string.Empty);
            game.RunUntilReceived("promocode");

            Assert.Equal(AdvancedTutorialStates.PromocodeFail, TutorialManager.Instance.LastAdvTutorialState);
            // A failed code leaves the spins at the starting 50, and the box stays open for
            // another try.
            Assert.Equal(50, game.Forms.Spins);
            Assert.True(Box(game, FormType.MessageBoxSmall).IsOpened);
        }
    }

    /// <summary>A box's banner picture, loaded from a URL, and the indicator shown while it loads.</summary>
    private static void Banner(string name, Transform frame)
    {
        // The picture node holds both the Image and the UrlImageLoader that fills it from a URL.
        GameSession.Node(name, frame, typeof(Image), typeof(UrlImageLoader));
        // The indicator sits under Loading, which is shown while the picture loads.
        GameSession.Node("LoadingIndicator", GameSession.Node("Loading", frame).transform, typeof(MoveControlEffect));
    }

    [Fact]
    public void LikingTheGameLeadsToRatingItAndJoiningTheCommunityIsRemembered()
    {
        using (var game = GameSession.Start())
        {
            Lobby(game, (root, frames) =>
            {
                var like = GameSession.Node("LikeAppFrame", frames).transform;
                GameSession.Node("YesButton", like, typeof(Button));
                GameSession.Node("NoButton", like, typeof(Button));
                Banner("bannerImage", like);
                var rate = GameSession.Node("RateAppFrame", frames).transform;
                GameSession.Node("RateButton", rate, typeof(Button));
                // Five star nodes, star_0 to star_4, the names the rate frame looks up.
                for (var i = 0; i < 5; i++)
                    GameSession.Node("star_" + i, rate);
                Banner("bannerImage", rate);
                GameSession.Node("StarRatingFrame", frames, typeof(ScaleControlEffect), typeof(FadeSpriteEffect));
                var join = GameSession.Node("JoinCommunityFrame", frames).transform;
                GameSession.Node("JoinButton", join, typeof(Button), typeof(Image), typeof(ScaleControlEffect));
                GameSession.Node("TitleText", join, typeof(TextMeshProUGUI));
                Banner("backgroundImage", join);
            });

            game.Forms.OpenMessageBox(MessageBoxType.LikeApp);
            Click(Shown("MessageBox", "LikeAppFrame", "YesButton"), "YesButton");

            // The rating box follows, its five stars shown one by one once its banner has loaded.
            var rateApp = Shown("MessageBox", "RateAppFrame", "RateButton");
            // Liking the game is not yet rating it.
            Assert.False(game.Forms.IsRateApp);
            // The stars count as shown when the first child of each of the five is active; they
            // appear one by one, so this polls.
            Assert.True(EngineLoop.RunUntil(() => Enumerable.Range(0, 5).All(i => rateApp.FindTransformByName("star_" + i).GetChild(0).gameObject.activeSelf), 5));
            Click(rateApp, "RateButton");
            game.RunUntilReceived("rateapp");
            Assert.True(game.Forms.IsRateApp);
            Assert.True(Closed(game));

            // Opened again, with their banners already in, the boxes offer their buttons at once.
            game.Forms.OpenMessageBox(MessageBoxType.RateApp);
            Shown("MessageBox", "RateAppFrame", "RateButton");
            // Closing by the close button, with no choice made in the box.
            Box(game).OnCloseClick();
            Assert.True(Closed(game));
            game.Forms.OpenMessageBox(MessageBoxType.LikeApp);
            Shown("MessageBox", "LikeAppFrame", "NoButton");
            Box(game).OnCloseClick();
            Assert.True(Closed(game));

            game.Forms.OpenMessageBox(MessageBoxType.JoinCommunity);
            var community = Shown("MessageBox", "JoinCommunityFrame", "JoinButton");
            // The title is the join_community_text translation used as a format string, with the
            // social network's name put in its placeholder.
            Assert.Equal(string.Format(LocalizationManager.Instance.Translate("join_community_text"), LocalizationManager.Instance.GetSocialNetwork()), GameSession.Text(community, "TitleText"));
            Click(community, "JoinButton");
            game.RunUntilReceived("joinCommunity");
            // The join is remembered on FormManager once joinCommunity has been received.
            Assert.True(game.Forms.IsPlayerJoinToCommunity);
            Assert.True(Closed(game));
        }
    }

    [Fact]
    public void CollectionsShowTheDragonsAtTheTopLevelAndCountTheNewOnesOnTheMenu()
    {
        using (var game = GameSession.Start())
        {
            // Only this first dragon is at level 10 when the collections are first shown.
            game.Player().Dragons[0].Level = 10;
            Lobby(game, (root, frames) =>
            {
                var content = GameSession.Node("Content", GameSession.Node("CollectionsForm", root).transform).transform;
                GameSession.Node("MyDragonsGrid", GameSession.Node("DragonsTab", content).transform, typeof(GridLayoutGroup));
                GameSession.Node("EnemiesGrid", GameSession.Node("EnemiesTab", content).transform, typeof(GridLayoutGroup));
                foreach (var toggle in new[] { "DragonsToggle", "EnemiesToggle" })
                    GameSession.Node(toggle, content, typeof(Toggle));
                foreach (var button in new[] { "CloseButton", "LeftArrow", "RightArrow" })
                    GameSession.Node(button, content, typeof(Button));
                var frame = GameSession.Node("CollectionDragonFrame", frames).transform;
                GameSession.Node("DragonImage", frame, typeof(Image));
                GameSession.Node("NameText", frame, typeof(TextMeshProUGUI));
            });
            var collections = GameObject.Find("CollectionsForm").transform;
            // For each active row in the dragons grid, whether its name is enabled, which marks a
            // dragon that is in the collection.
            Func<bool[]> named = () => GameSession.ActiveRows(collections.FindTransformByName("MyDragonsGrid")).Select(r => r.FindTransformByName("NameText").GetComponent<TextMeshProUGUI>().enabled).ToArray();

            // The dragons as the dragons box asks for them; only a dragon at level 10 is in the collection.
            DragonsManager.Instance.RequestDragonsServerData();
            game.RunUntilReceived("getdragonsinfo");
            Menu(SettingsMenuEnum.Collections).GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => collections.Find("Content").gameObject.activeSelf, 5));
            Assert.True(collections.FindTransformByName("DragonsTab").gameObject.activeSelf);
            // Ten rows are shown, and only the first, the dragon at level 10, shows its name.
            Assert.Equal(new[] { true }.Concat(Enumerable.Repeat(false, 9)), named());
            // The first dragon's name is the translation of "element_0".
            Assert.Equal(LocalizationManager.Instance.Translate("element_0"), GameSession.Text(GameSession.ActiveRows(collections.FindTransformByName("MyDragonsGrid"))[0], "NameText"));

            // Another dragon reaches level 10: the menu counts it as new.
            game.Player().Dragons[2].Level = 10;
            DragonsManager.Instance.RequestDragonsServerData();
            game.RunUntilReceived("getdragonsinfo");
            // After the new server data the third dragon, Dragons[2], is named too.
            Assert.True(named()[2]);
            var badge = Menu(SettingsMenuEnum.Collections).Find("Notification");
            Assert.True(badge.gameObject.activeSelf);
            // The badge counts one new dragon since the collections were last shown.
            Assert.Equal("1", GameSession.Text(badge, "NotificationText"));
        }
    }
}
