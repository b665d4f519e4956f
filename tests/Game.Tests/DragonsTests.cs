using System;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player's dragons: unlocking a dragon locked after an arena fight, and asking friends to
/// help defend an island, through the lobby's boxes and forms and the server stand-in.
/// </summary>
public class DragonsTests
{
    private static GameObject Node(string name, Transform parent, params Type[] components)
    {
        return GameSession.Node(name, parent, components);
    }

    /// <summary>The large or small message box form: its content, close controls and the frame holder.</summary>
    private static void MessageBoxForm(string name, Transform root)
    {
        var form = Node(name, root).transform;
        var content = Node("Content", form, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform;
        Node("FrameRoot", content);
        Node("BaseImage", content, typeof(Image));
        Node("CloseButton", Node("CloseButtonHolder", content).transform, typeof(Button));
        Node("closeClicker", form, typeof(Button));
        Node("Backs", form, typeof(FadeSpriteEffect));
    }

    /// <summary>A dragon's tile, as DragonItemFrame and DragonItemCentralFrame look it up.</summary>
    private static void DragonItem(string name, Transform frames)
    {
        var item = Node(name, frames, typeof(FadeSpriteEffect), typeof(MoveControlEffect)).transform;
        Node("Content", item, typeof(ScaleControlEffect));
        foreach (var image in new[] { "Avatar", "FrameOutline", "addLockDragonImage", "FrameGlowOutline", "Element" })
            Node(image, item, typeof(Image));
        foreach (var panel in new[] { "YellowPlusDragon", "AvailableAbility", "AddLockDragon" })
            Node(panel, item);
        var avatarDefault = Node("AvatarDefaultContent", item).transform;
        Node("backgroundWhite", avatarDefault, typeof(Image));
        Node("AvatarDefault", avatarDefault, typeof(Image));
        foreach (var stat in new[] { "Level", "Defence", "Attack", "UnlockLevel" })
            Node(stat + "Text", Node(stat, item, typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
        var lockPanel = Node("DragonLockPanel", item).transform;
        Node("Lock", lockPanel, typeof(Image));
        Node("LockTimerText", Node("LockTimerPanel", lockPanel).transform, typeof(TextMeshProUGUI), typeof(TimerController));
        Node("AbilityValuelText", item, typeof(TextMeshProUGUI));
        Node("ClickHandler", item, typeof(Button));
        Node("LevelUpText", item, typeof(TextMeshProUGUI), typeof(FadeSpriteEffect), typeof(ScaleControlEffect), typeof(MoveControlEffect));
    }

    private static GameServer.Player Player(GameSession game)
    {
        return game.Server.Players.Values.Single();
    }

    /// <summary>
    /// The lobby's GUI scene built here, with the lobby scene's camera, after the first tutorial,
    /// so the lobby's message boxes open.
    /// </summary>
    private static void Lobby(GameSession game, Action<Transform, Transform> build)
    {
        CameraBehaviour.Instance = new GameObject("Camera").AddComponent<CameraBehaviour>();
        game.Lobby(build);
        TutorialManager.Instance.SetStateTutorial(TutorialState.Complete);
    }

    /// <summary>
    /// The unlock box of a dragon locked after an arena fight offers the free key; with it the
    /// dragon is unlocked, the box closes and the dragons the game knows have the lock gone.
    /// </summary>
    [Fact]
    public void ArenaLockedDragonIsUnlockedWithTheFreeKey()
    {
        using (var game = GameSession.Start())
        {
            Lobby(game, (root, frames) =>
            {
                MessageBoxForm("MessageBox", root);
                MessageBoxForm("MessageBoxSmall", root);
                var unlock = Node("DragonArenaUnlockFrame", frames).transform;
                Node("buyButtonText", Node("BuyKeyButton", Node("buyKeysPanel", unlock).transform, typeof(Button)).transform, typeof(TextMeshProUGUI));
                Node("GetFreeKeyButton", Node("freeKeysPanel", unlock).transform, typeof(Button));
                Node("keyCountText", Node("KeyCountPanel", unlock).transform, typeof(TextMeshProUGUI));
                Node("timerText", unlock, typeof(TextMeshProUGUI), typeof(TimerController));
                Node("OpenKeyButton", unlock, typeof(Button));
                Node("DragonRoot", unlock);
                DragonItem("DragonItemCentralFrame", frames);
            });
            // What the dragons box and the PvP form do to refresh the dragons.
            DragonsManager.Instance.RequestDragonsServerData();
            game.RunUntilReceived("getdragonsinfo");
            Assert.True(DragonsManager.Instance.DragonsDictionary[2].LockTime > 0);

            // A tap on the locked dragon in the PvP form opens its unlock box.
            game.Forms.OpenMessageBox(MessageBoxType.DragonUnlock, 2);
            game.RunUntilReceived("dailyBonusDataRequest");
            var box = GameObject.Find("MessageBox").transform.Find("Content/FrameRoot").GetChild(0);
            Func<string, Transform> find = name => box.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
            Assert.Equal("x0", find("keyCountText").GetComponent<TextMeshProUGUI>().text);
            Assert.True(find("freeKeysPanel").gameObject.activeSelf);

            find("GetFreeKeyButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("getDailyBonusKey");
            Assert.Equal("x1", find("keyCountText").GetComponent<TextMeshProUGUI>().text);

            find("OpenKeyButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("unlockdragon");
            Assert.Equal(0, DragonsManager.Instance.DragonsDictionary[2].LockTime);
            Assert.True(EngineLoop.RunUntil(() => !game.Forms.IsMessageBoxOpen(), 2f));
        }
    }

    /// <summary>
    /// The friends tab of the defense form lists the friends who can help against the evil dragon
    /// attacking an island; asking one of them marks the friend as asked.
    /// </summary>
    [Fact]
    public void FriendAskedToHelpDefendTheIslandIsShownAsAsked()
    {
        using (var game = GameSession.Start())
        {
            Player(game).Friends.Add(new JsonObject { ["playername"] = "Ann", ["loginname"] = "8" });
            Player(game).Friends.Add(new JsonObject { ["playername"] = "Bob", ["loginname"] = "9" });
            Transform list = null;
            Lobby(game, (root, frames) =>
            {
                var content = Node("Content", Node("DragonsDefenseForm", root).transform).transform;
                Node("CloseButton", content, typeof(Button));
                Node("InviteAllButton", content, typeof(Button));
                Node("FriendsToggle", content, typeof(Toggle));
                Node("DragonsToggle", content, typeof(Toggle));
                var scroll = Node("DragonsItemsScroll", content, typeof(ScrollRect)).transform;
                Node("DragonsItemsRoot", scroll, typeof(GridLayoutGroup));
                list = Node("FriendsItemsRoot", scroll, typeof(GridLayoutGroup)).transform;

                var row = Node("DragonDefenseFriendFrame", frames).transform;
                Node("NameText", row, typeof(TextMeshProUGUI));
                Node("InviteButton", row, typeof(Button));
                Node("Invited", row);
                Node("AvatarRoot", row);
                Node("DragonRoot", row);
            });
            DragonsManager.Instance.RequestDragonsServerData();
            game.RunUntilReceived("getdragonsinfo");
            var battle = DragonsManager.Instance.GetBattleInfoByIslandId(0);
            // What the map does for the island under attack that it shows.
            ClientTransportManager.SendCommand("pvefriendlist", battle.Id);
            game.RunUntilReceived("pvefriendlist");

            // The map's friend slot of the island under attack opens the friends tab.
            game.Forms.OpenDragonDefenseForm(0, DragonDefenseType.Friends);
            EngineLoop.Step();
            var rows = Enumerable.Range(0, list.childCount).Select(list.GetChild).Where(t => t.gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(r => r.Find("NameText").GetComponent<TextMeshProUGUI>().text));
            Assert.True(rows[0].Find("InviteButton").gameObject.activeSelf);

            rows[0].Find("InviteButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("pveinvitefriend");
            Assert.False(rows[0].Find("InviteButton").gameObject.activeSelf);
            Assert.True(rows[0].Find("Invited").gameObject.activeSelf);
            Assert.True(rows[1].Find("InviteButton").gameObject.activeSelf);
            Assert.Equal(1, battle.InviteCount);
        }
    }
}
