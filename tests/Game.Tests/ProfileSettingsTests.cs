using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The profile, the settings and the social connect, opened from the lobby's settings menu on a
/// small lobby built here, with the server stand-in answering.
/// </summary>
public class ProfileSettingsTests
{
    /// <summary>
    /// What the lobby's scene holds for message boxes to open over it: the two message boxes, the
    /// settings menu with its entries, which FormManager hides and shows with the scene's panels,
    /// and the lobby camera, here looking at none of the screens (the roulette, island and bonus
    /// forms are not built). Message boxes also wait for the first tutorial, which the player has
    /// finished.
    /// </summary>
    internal static void LobbyScene(Transform root, Transform frames)
    {
        MessageBox(root, "MessageBox");
        MessageBox(root, "MessageBoxSmall");
        SettingsForm(root);
        var entry = Node("SettingsMenuFrame", frames, typeof(Button)).transform;
        Node("Icon", entry, typeof(Image));
        Node("Title", entry, typeof(TextMeshProUGUI));
        CameraBehaviour.Instance = new GameObject("Camera").AddComponent<CameraBehaviour>();
        CameraBehaviour.Instance.MoveTo(CameraPositions.None);
        TutorialManager.Instance.SetStateTutorial(TutorialState.Complete);
    }

    /// <summary>
    /// The lobby's message box: its page root FrameRoot, the close controls and the faded parts.
    /// </summary>
    private static void MessageBox(Transform root, string name)
    {
        var box = Node(name, root).transform;
        var content = Node("Content", box, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform;
        Node("closeClicker", content, typeof(Button));
        Node("CloseButton", Node("CloseButtonHolder", content).transform, typeof(Button));
        Node("BaseImage", content, typeof(Image));
        Node("FrameRoot", content);
        Node("Backs", box, typeof(FadeSpriteEffect));
    }

    /// <summary>
    /// The lobby's settings menu: its entries' panel and the player's avatar, which opens the
    /// profile.
    /// </summary>
    private static void SettingsForm(Transform root)
    {
        var content = Node("Content", Node("SettingsForm", root, typeof(SettingsFormController)).transform).transform;
        Node("ButtonsPanel", content);
        Node("AvatarRoot", content);
        Node("ProfileClicker", content, typeof(Button));
    }

    private static GameObject Node(string name, Transform parent, params Type[] components)
    {
        return GameSession.Node(name, parent, components);
    }

    private static void Click(Transform button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// The profile page of the message box: the player's panel with its edit button, and the
    /// choice of avatars, shields and colours with its tiles; the dragons' row below.
    /// </summary>
    private static void ProfileFrame(Transform frames)
    {
        var frame = Node("ProfileFrame", frames).transform;
        Node("AvatarFrameRoot", frame);
        foreach (var text in new[] { "NameText_tmpro", "UserIdText", "LevelText", "GoldText", "DragonText" })
            Node(text, frame, typeof(TextMeshProUGUI));
        Node("EditButton", Node("InfoPanel", frame).transform, typeof(Button));
        var choose = Node("ChoosePanel", frame).transform;
        foreach (var root in new[] { "AvatarRoot", "ShieldRoot", "ColorRoot" })
            Node(root, choose);
        foreach (var toggle in new[] { "AvatarToggle", "ShieldToggle", "ColorToggle" })
            Node(toggle, choose, typeof(Toggle));
        foreach (var button in new[] { "SaveButton", "CancelButton", "LeftArrow", "RightArrow" })
            Node(button, choose, typeof(Button));
        Node("DragonGridPanel", frame, typeof(GridLayoutGroup));
        Node("Connected", frame);
        Node("Disconnected", frame);

        var tile = Node("ProfileAvatarFrame", frames, typeof(Button)).transform;
        Node("Avatar", tile, typeof(Image));
        Node("Select", tile, typeof(Image));
        tile = Node("ProfileShieldFrame", frames, typeof(Button)).transform;
        Node("Shield", tile, typeof(Image));
        Node("Select", tile, typeof(Image));
        tile = Node("ProfileColorFrame", frames, typeof(Button)).transform;
        Node("IconImage", tile, typeof(Image));
        Node("DragonImage", tile, typeof(Image));
        Node("Select", tile, typeof(Image));
        var dragon = Node("DragonProfileFrame", frames).transform;
        Node("AvatarDefaultPanel", dragon);
        Node("Avatar", dragon, typeof(Image));
    }

    [Fact]
    public void ProfileSavesTheAvatarShieldAndColourChosenOnItsTiles()
    {
        using (var game = GameSession.Start())
        {
            var forms = game.Lobby((root, frames) =>
            {
                LobbyScene(root, frames);
                ProfileFrame(frames);
            });
            // The lobby's 3D scene is not in this build: FxManager is started on its roots as its
            // loading does, which reads the dragons' colours; the player's dragons, which the
            // profile lists, are asked for as the dragons' box does.
            var lobby = new GameObject("lobby").transform;
            new GameObject("FxCamera", typeof(Camera));
            IslandCollection.Instance.fxManager.Init(new GameObject("FX").transform, new GameObject("FXPool").transform, lobby);
            DragonsManager.Instance.RequestDragonsServerData();
            game.RunUntilReceived("getdragonsinfo");
            Assert.NotNull(forms.GetDragonColorByType((DragonColorType)2));

            // The settings menu is on screen, as ShowLobbyForms leaves it; its avatar opens the profile.
            forms.Get(FormType.SettingsForm).Show();
            Click(GameObject.Find("ProfileClicker").transform);
            game.RunUntilReceived("statistics");

            var profile = GameObject.Find("MessageBox").transform.FindTransformByName("ProfileFrame(Clone)");
            Assert.Equal("UserId 1", profile.FindTransformByName("UserIdText").GetComponent<TextMeshProUGUI>().text);
            Click(profile.FindTransformByName("EditButton"));
            Click(profile.FindTransformByName("AvatarRoot").GetChild(5));
            profile.FindTransformByName("ShieldToggle").GetComponent<Toggle>().isOn = true;
            Click(profile.FindTransformByName("ShieldRoot").GetChild(3));
            profile.FindTransformByName("ColorToggle").GetComponent<Toggle>().isOn = true;
            Click(profile.FindTransformByName("ColorRoot").GetChild(2));
            Click(profile.FindTransformByName("SaveButton"));
            game.RunUntilReceived("editprofile");

            Assert.Equal("5", PlayerData.avatarId);
            Assert.Equal(3, PlayerData.shield);
            Assert.Equal((DragonColorType)2, forms.DragonColor);
            Assert.False(profile.FindTransformByName("ChoosePanel").gameObject.activeSelf);
        }
    }

    /// <summary>
    /// The settings page of the message box: the sound and music sliders with their icons, and the
    /// two notification switches.
    /// </summary>
    private static void SettingsFrame(Transform frames)
    {
        var frame = Node("SettingsFrame", frames).transform;
        foreach (var slider in new[] { "SoundSlider", "MusicSlider", "AttackStealSwitcher", "GeneralSwitcher" })
            Node(slider, frame, typeof(Slider));
        foreach (var icon in new[] { "SoundIcon", "MusicIcon" })
            Node("Cross", Node(icon, frame, typeof(Button)).transform, typeof(Image));
        Node("VerText", frame, typeof(TextMeshProUGUI));
    }

    [Fact]
    public void SettingsTurnTheMusicOffAndTheNoticesOnAndKeepThem()
    {
        // The settings are kept in PlayerPrefs, which outlive a test: it starts with none saved and
        // puts back what was there.
        var before = PlayerPrefs.GetString("settings", string.Empty);
        PlayerPrefs.SetString("settings", string.Empty);
        using (var game = GameSession.Start())
        {
            try
            {
                Transform music = null;
                var forms = game.Lobby((root, frames) =>
                {
                    LobbyScene(root, frames);
                    SettingsFrame(frames);
                    // The scene's sounds, and its music, whose two themes the lobby plays.
                    Node("SoundRoot", root);
                    music = Node("MusicRoot", root).transform;
                    Node("gameplay_1", music, typeof(AudioSource)).GetComponent<AudioSource>().clip = new AudioClip();
                    Node("gameplay_2", music, typeof(AudioSource)).GetComponent<AudioSource>().clip = new AudioClip();
                });
                forms.Get(FormType.SettingsForm).Show();
                Click(GameObject.Find("ButtonsPanel").transform.GetChild((int)SettingsMenuEnum.Settings));
                Transform page = null;
                Assert.True(EngineLoop.RunUntil(() => (page = GameObject.Find("SettingsFrame(Clone)")?.transform) != null, 5));

                page.FindTransformByName("MusicSlider").GetComponent<Slider>().value = 0;
                page.FindTransformByName("GeneralSwitcher").GetComponent<Slider>().value = 1;
                game.RunUntilReceived("saveNotificationSettings");
                Click(GameObject.Find("MessageBox").transform.FindTransformByName("CloseButton"));
                Assert.True(EngineLoop.RunUntil(() => !page.gameObject.activeInHierarchy, 5));

                Assert.Equal(0, music.GetComponents<AudioSource>().Single(source => source.isPlaying).volume);
                Assert.True(page.FindTransformByName("MusicIcon").Find("Cross").GetComponent<Image>().enabled);
                // Kept on this device as the lobby synced them back.
                var saved = new Settings();
                Assert.Equal(0, saved.MusicValue);
                Assert.True(saved.GeneralNotification);
                Assert.False(saved.AttackNotification);
            }
            finally
            {
                PlayerPrefs.SetString("settings", before);
            }
        }
    }

    /// <summary>
    /// FormManager registers every lobby form, also those this small scene leaves out, which are
    /// never initialised; the game's scene has them all. A restart unloads the forms, which an
    /// uninitialised one can't, so they are dropped, as if the scene held just the forms built here.
    /// </summary>
    private static void DropFormsNotInScene(FormManager forms)
    {
        var registered = (IDictionary)typeof(FormManager).GetField("forms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(forms);
        foreach (var type in registered.Keys.Cast<FormType>().ToList())
        {
            if (GameObject.Find(forms.Get(type).PrefabName) == null)
            {
                registered.Remove(type);
            }
        }
    }

    [Fact]
    public void FacebookConnectRestartsTheGameLinkedToTheFacebookAccount()
    {
        using (var game = GameSession.Start())
        {
            try
            {
                var forms = game.Lobby((root, frames) =>
                {
                    LobbyScene(root, frames);
                    Node("LoginButton", Node("FacebookConnectFrame", frames).transform, typeof(Button));
                });
                DropFormsNotInScene(forms);
                forms.Get(FormType.SettingsForm).Show();
                // Inviting friends without a social login offers to connect.
                Click(GameObject.Find("ButtonsPanel").transform.GetChild((int)SettingsMenuEnum.InviteFriends));
                Transform page = null;
                Assert.True(EngineLoop.RunUntil(() => (page = GameObject.Find("FacebookConnectFrame(Clone)")?.transform) != null, 5));
                var sent = game.Server.Received.Count;
                Click(page.Find("LoginButton"));
                game.RunUntilReceived("gameData");

                // Once the box has closed, the game logs in to the lobby again, links the account and enters.
                Assert.True(SocialNetworkManager.Instance.IsLoginned);
                Assert.Equal(new[] { "login", "ppoints", "fblogin", "gameData" }, game.Server.Received.Skip(sent));
                Assert.Equal(Facebook.Unity.FB.LocalUserId, game.Server.Players.Values.Single().FacebookId);
            }
            finally
            {
                SocialNetworkManager.Instance.LogOut();
            }
        }
    }
}
