using System.Linq;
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
    private static void Click(Transform button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void ProfileSavesTheAvatarShieldAndColourChosenOnItsTiles()
    {
        using (var game = GameSession.Start())
        {
            var forms = game.Lobby((root, frames) =>
            {
                GameSession.MessageBoxLobby(root, frames);
                GameSession.ProfileFrame(frames);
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
            Click(profile.FindTransformByName("ColorRoot").GetChild(9));
            Click(profile.FindTransformByName("SaveButton"));
            game.RunUntilReceived("editprofile");

            Assert.Equal("5", PlayerData.avatarId);
            Assert.Equal(3, PlayerData.shield);
            Assert.Equal((DragonColorType)9, forms.DragonColor);
            Assert.Equal(9, game.Player().Color);
            Assert.False(profile.FindTransformByName("ChoosePanel").gameObject.activeSelf);
        }
    }

    /// <summary>
    /// The settings page of the message box: the sound and music sliders with their icons, and the
    /// two notification switches.
    /// </summary>
    private static void SettingsFrame(Transform frames)
    {
        var frame = GameSession.Node("SettingsFrame", frames).transform;
        foreach (var slider in new[] { "SoundSlider", "MusicSlider", "AttackStealSwitcher", "GeneralSwitcher" })
            GameSession.Node(slider, frame, typeof(Slider));
        foreach (var icon in new[] { "SoundIcon", "MusicIcon" })
            GameSession.Node("Cross", GameSession.Node(icon, frame, typeof(Button)).transform, typeof(Image));
        GameSession.Node("VerText", frame, typeof(TextMeshProUGUI));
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
                    GameSession.MessageBoxLobby(root, frames);
                    SettingsFrame(frames);
                    // The scene's sounds, and its music, whose two themes the lobby plays.
                    GameSession.Node("SoundRoot", root);
                    music = GameSession.Node("MusicRoot", root).transform;
                    GameSession.Node("gameplay_1", music, typeof(AudioSource)).GetComponent<AudioSource>().clip = new AudioClip();
                    GameSession.Node("gameplay_2", music, typeof(AudioSource)).GetComponent<AudioSource>().clip = new AudioClip();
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

    [Fact]
    public void FacebookConnectRestartsTheGameLinkedToTheFacebookAccount()
    {
        using (var game = GameSession.Start())
        {
            var sent = game.Server.Received.Count;
            game.ConnectFacebook();

            // Once the box has closed, the game logs in to the lobby again, links the account and enters.
            Assert.True(SocialNetworkManager.Instance.IsLoginned);
            Assert.Equal(new[] { "login", "ppoints", "fblogin", "gameData" }, game.Server.Received.Skip(sent));
            Assert.Equal(Facebook.Unity.FB.LocalUserId, game.Server.Players.Values.Single().FacebookId);
        }
    }
}
