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
    /// <summary>
    /// The lobby's GUI scene built here, with the lobby scene's camera, after the first tutorial,
    /// so the lobby's message boxes open.
    /// </summary>
    private static void Lobby(GameSession game, Action<Transform, Transform> build)
    {
        GameSession.LobbyCamera();
        game.Lobby(build);
        GameSession.CompleteFirstTutorial();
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
                GameSession.MessageBoxForm("MessageBox", root);
                GameSession.MessageBoxForm("MessageBoxSmall", root);
                var unlock = GameSession.Node("DragonArenaUnlockFrame", frames).transform;
                GameSession.Node("buyButtonText", GameSession.Node("BuyKeyButton", GameSession.Node("buyKeysPanel", unlock).transform, typeof(Button)).transform, typeof(TextMeshProUGUI));
                GameSession.Node("GetFreeKeyButton", GameSession.Node("freeKeysPanel", unlock).transform, typeof(Button));
                GameSession.Node("keyCountText", GameSession.Node("KeyCountPanel", unlock).transform, typeof(TextMeshProUGUI));
                GameSession.Node("timerText", unlock, typeof(TextMeshProUGUI), typeof(TimerController));
                GameSession.Node("OpenKeyButton", unlock, typeof(Button));
                GameSession.Node("DragonRoot", unlock);
                var dragon = GameSession.DragonItem("DragonItemCentralFrame", frames);
                GameSession.Node("LevelUpText", dragon, typeof(TextMeshProUGUI), typeof(FadeSpriteEffect), typeof(ScaleControlEffect), typeof(MoveControlEffect));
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
            game.Player().Friends.Add(new JsonObject { ["playername"] = "Ann", ["loginname"] = "8" });
            game.Player().Friends.Add(new JsonObject { ["playername"] = "Bob", ["loginname"] = "9" });
            Transform list = null;
            Lobby(game, (root, frames) =>
            {
                var content = GameSession.Node("Content", GameSession.Node("DragonsDefenseForm", root).transform).transform;
                GameSession.Node("CloseButton", content, typeof(Button));
                GameSession.Node("InviteAllButton", content, typeof(Button));
                GameSession.Node("FriendsToggle", content, typeof(Toggle));
                GameSession.Node("DragonsToggle", content, typeof(Toggle));
                var scroll = GameSession.Node("DragonsItemsScroll", content, typeof(ScrollRect)).transform;
                GameSession.Node("DragonsItemsRoot", scroll, typeof(GridLayoutGroup));
                list = GameSession.Node("FriendsItemsRoot", scroll, typeof(GridLayoutGroup)).transform;

                var row = GameSession.Node("DragonDefenseFriendFrame", frames).transform;
                GameSession.Node("NameText", row, typeof(TextMeshProUGUI));
                GameSession.Node("InviteButton", row, typeof(Button));
                GameSession.Node("Invited", row);
                GameSession.Node("AvatarRoot", row);
                GameSession.Node("DragonRoot", row);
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
            var rows = GameSession.ActiveRows(list);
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
