using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The account: signing in when the servers fail or the client is old, the connection lost and
/// back, creating the player (name, avatar, emblem) and the tutorial's naming steps.
/// </summary>
public class AccountTests
{
    /// <summary>ClientTransportManager's wait before it asks the auth server again after an error.</summary>
    private const float WaitTime = 3f;

    /// <summary>The objects of a player form (CreatePlayerForm, EmblemSelectForm) that a test uses.</summary>
    private sealed class PlayerForm
    {
        public GameObject Content;
        public InputField Name;
        public Button Save;
        public Button Right;
    }

    /// <summary>
    /// The prefab objects of a player form: CreatePlayerForm has a name field, both have the arrows,
    /// their scale effects, the save button and the picture's holder.
    /// </summary>
    private static PlayerForm BuildPlayerForm(Transform root, string prefab, string holder)
    {
        var form = new PlayerForm();
        var content = GameSession.Node("Content", GameSession.Node(prefab, root).transform).transform;
        form.Content = content.gameObject;
        if (prefab == "CreatePlayerForm")
        {
            form.Name = GameSession.Node("InputNameField", content, typeof(InputField)).GetComponent<InputField>();
            GameSession.Node("Placeholder", content, typeof(TextMeshProUGUI));
        }

        form.Save = GameSession.Node("SaveButton", content, typeof(Button)).GetComponent<Button>();
        GameSession.Node("LeftButton", content, typeof(Button));
        form.Right = GameSession.Node("RightButton", content, typeof(Button)).GetComponent<Button>();
        GameSession.Node("LeftImage", content, typeof(ScaleControlEffect));
        GameSession.Node("RightImage", content, typeof(ScaleControlEffect));
        GameSession.Node(holder, content);
        return form;
    }

    [Fact]
    public void AnOldClientIsAskedToUpdateAndAServerErrorIsShownAndAuthTriedAgain()
    {
        using (var game = GameSession.Start())
        {
            var log = new List<string>();
            Application.LogCallback onLog = (message, stack, type) => log.Add(message);
            Application.logMessageReceived += onLog;
            try
            {
                // A kick before any connection error shows the can't-connect screen.
                ClientTransportManager.Instance.KickUser();
                EngineLoop.Step();
                Assert.Equal(LoadingScreenControl.LoginForm.CantConnect, GameObject.Find("LoadingRoot").GetComponent<LoadingScreenControl>().Form);

                // The next sign-in asks an auth server whose game servers are down, from an old client.
                var config = game.Forms.AppConfig;
                var apiVersion = config.ApiVersion;
                config.AuthServerUrl = game.Server.Prefix + "authdown";
                config.ApiVersion = "0";
                StartGameManager.Instance.Restart();
                var screen = GameObject.Find("LoadingRoot").GetComponent<LoadingScreenControl>();
                var attempts = 0;
                ClientTransportManager.Instance.OnNetworkProblems += (s, e) => attempts++;
                LobbyManager.Instance.Start(LoginManager.Instance.Login);

                const string popup = "Native update popup: a new version of the app is required";
                Assert.True(EngineLoop.RunUntil(() => log.Contains(popup), 2f));
                // It waits for the player's answer to quit: no other sign-in and no error message.
                EngineLoop.Run(WaitTime + 1f);
                Assert.Single(log.FindAll(line => line == popup));
                Assert.Equal(1, attempts);
                Assert.NotEqual(LoadingScreenControl.LoginForm.CantConnect, screen.Form);

                // An up-to-date client is told that no game server is available, and asks again
                // after a wait.
                config.ApiVersion = apiVersion;
                LobbyManager.Instance.Start(LoginManager.Instance.Login);
                Assert.True(EngineLoop.RunUntil(() => screen.Form == LoadingScreenControl.LoginForm.CantConnect, 2f));
                Assert.Contains("Connection error: No game servers available, please come back later", log);
                var tried = attempts;
                Assert.False(EngineLoop.RunUntil(() => attempts > tried, WaitTime - 0.5f));
                Assert.True(EngineLoop.RunUntil(() => attempts > tried, 1f));
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }

    [Fact]
    public void ALostConnectionShowsTheDisconnectFormUntilTheServerAnswersAgain()
    {
        using (var game = GameSession.Start())
        {
            GameObject content = null;
            game.Lobby((root, frames) =>
            {
                var form = GameSession.Node("DisconnectForm", root).transform;
                content = GameSession.Node("Content", form, typeof(Image), typeof(FadeSpriteEffect), typeof(ScaleControlEffect));
                GameSession.Node("LoadingIndicator", form, typeof(RotateControlEffect));
                GameSession.Node("Backs", form, typeof(Image), typeof(FadeSpriteEffect));
            });
            var disconnect = (DisconnectForm)game.Forms.Get(FormType.DisconnectForm);

            game.Server.Stop();
            // The next ping fails; the pings go out every 5 s once the transport's clock has started.
            Assert.True(EngineLoop.RunUntil(() => disconnect.IsOpened, 12f));
            Assert.True(content.activeSelf);

            game.Server.Start();
            Assert.True(EngineLoop.RunUntil(() => !content.activeSelf, 7f));
            Assert.False(disconnect.IsOpened);
        }
    }

    [Fact]
    public void ANewPlayersNameAvatarEmblemAndColourComeBackAfterARestartIntoTheLobby()
    {
        using (var game = GameSession.Start())
        {
            PlayerForm player = null;
            PlayerForm emblem = null;
            PlayerForm color = null;
            GameSession.LobbyScene("DragonColorSelect");
            game.Lobby((root, frames) =>
            {
                player = BuildPlayerForm(root, "CreatePlayerForm", "AvatarHolder");
                emblem = BuildPlayerForm(root, "EmblemSelectForm", "EmblemHolder");
                color = BuildPlayerForm(root, "ColorDragonSelectForm", "ColorHolder");
                GameSession.Node("Avatar", GameSession.Node("AvatarFrame", frames).transform, typeof(Image));
            });

            // A player with no name gets the player form instead of the lobby.
            game.Forms.ShowLobbyForms();
            Assert.True(player.Content.activeSelf);
            // After the short demo a name is proposed.
            EngineLoop.Run(0.5f);
            Assert.NotEqual(string.Empty, player.Name.text);
            player.Name.text = "Ann";
            player.Right.onClick.Invoke();
            player.Save.onClick.Invoke();
            game.RunUntilReceived("savePlayerData");
            Assert.Equal("Ann", PlayerData.playerName);
            Assert.False(player.Content.activeSelf);
            var avatar = PlayerData.avatarId;

            // The emblem form, as the tutorial opens it.
            game.Forms.Get(FormType.EmblemForm).Show();
            EngineLoop.Run(0.5f);
            emblem.Right.onClick.Invoke();
            emblem.Save.onClick.Invoke();
            game.RunUntilReceived("savePlayerData");
            var shield = PlayerData.shield;

            // The dragon's colour, as the tutorial opens its form: the arrows step through the 24
            // colours from the random one it starts on, each shown on the dragon, and the player
            // picks colour 4.
            game.Forms.Get(FormType.ColorSelectForm).Show();
            EngineLoop.Run(0.5f);
            var picked = game.Forms.GetDragonColorByType((DragonColorType)4).BaseColor;
            var dragon = color.Content.transform.Find("ColorHolder").GetComponentInChildren<Image>();
            for (var i = 0; i < 24 && dragon.color != picked; i++)
                color.Right.onClick.Invoke();
            color.Save.onClick.Invoke();
            game.RunUntilReceived("savePlayerData");
            Assert.Equal(4, game.Player().Color);

            // The game restarts, as the Facebook connect does, with the client's memory of the
            // player gone: the lobby logs the player in with the choices and the first tutorial done.
            PlayerData.playerName = string.Empty;
            PlayerData.avatarId = string.Empty;
            PlayerData.shield = -1;
            var exceptions = new List<string>();
            Application.LogCallback onLog = (message, stack, type) =>
            {
                if (type == LogType.Exception)
                    exceptions.Add(message + stack);
            };
            Application.logMessageReceived += onLog;
            try
            {
                GameSession.DropFormsNotInScene(game.Forms);
                StartGameManager.Instance.Restart();
                LobbyManager.Instance.Start(LoginManager.Instance.Login);
                game.RunUntilReceived("gameData");
                Assert.Equal("Ann", PlayerData.playerName);
                Assert.Equal(avatar, PlayerData.avatarId);
                Assert.Equal(shield, PlayerData.shield);
                Assert.Equal((DragonColorType)4, game.Forms.DragonColor);
                Assert.Equal(TutorialState.Complete, TutorialManager.Instance.GetCurrentState());

                // Once the lobby's scenes and the GUI items' sprites are in (the engine's part: no scene
                // or bundle is in this build), the lobby opens on the roulette.
                GameSession.LobbyScene(RouletteTests.Effects);
                Transform roulette = null;
                game.Lobby((root, frames) =>
                {
                    roulette = GameSession.RouletteForm(root, frames);
                    GameSession.Node("AvatarRoot", GameSession.SettingsMenu(root));
                    GameSession.Node("AvatarFrame", frames);
                });
                GameSession.DropFormsNotInScene(game.Forms);
                GameSession.LobbyItems(game.Forms);
                Assert.True(EngineLoop.RunUntil(() => game.Forms.GetCurrentForm() == FormType.RouletteForm && FormManager.GetEventSystem().enabled, 5f));
                Assert.True(roulette.gameObject.activeSelf);
                Assert.Empty(exceptions);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }

    [Fact]
    public void AnEmptyNameCannotBeSaved()
    {
        using (var game = GameSession.Start())
        {
            PlayerForm player = null;
            game.Lobby((root, frames) => player = BuildPlayerForm(root, "CreatePlayerForm", "AvatarHolder"));
            game.Forms.ShowLobbyForms();
            EngineLoop.Run(0.5f);
            Assert.True(player.Save.interactable);

            player.Name.text = string.Empty;
            Assert.False(player.Save.interactable);
        }
    }

    [Fact]
    public void ATutorialLeftAtTheNamingOpensTheNameFormThenTheEmblemForm()
    {
        using (var game = GameSession.Start())
        {
            PlayerForm player = null;
            PlayerForm emblem = null;
            game.Lobby((root, frames) =>
            {
                var content = GameSession.Node("Content", GameSession.Node("TutorialForm", root).transform).transform;
                GameSession.Node("DragonsImage", content, typeof(Image), typeof(FadeSpriteEffect), typeof(ScaleControlEffect));
                GameSession.Node("YourIsland", content, typeof(Image), typeof(FadeSpriteEffect));
                GameSession.Node("TopText", content, typeof(TextMeshProUGUI), typeof(FadeSpriteEffect), typeof(MoveControlEffect));
                GameSession.Node("BottomText", content, typeof(TextMeshProUGUI), typeof(FadeSpriteEffect), typeof(MoveControlEffect));
                GameSession.Node("HandHolder", content);
                player = BuildPlayerForm(root, "CreatePlayerForm", "AvatarHolder");
                emblem = BuildPlayerForm(root, "EmblemSelectForm", "EmblemHolder");
            });
            var tutorial = TutorialManager.Instance;

            // The lobby's tutorial state, as ClientTransportManager hands it on: the player left the
            // tutorial before naming.
            tutorial.UpdateState(new List<int>(), (int)TutorialState.PrepareToFormNameRestore);
            Assert.True(EngineLoop.RunUntil(() => player.Content.activeSelf, 2f));
            Assert.Equal(TutorialState.ShowInputNameForm, tutorial.GetCurrentState());

            EngineLoop.Run(0.5f);
            player.Save.onClick.Invoke();
            game.RunUntilReceived("savePlayerData");
            Assert.False(player.Content.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => emblem.Content.activeSelf, 2f));
            Assert.Equal(TutorialState.PrepareToArmsRestore, tutorial.GetCurrentState());

            EngineLoop.Run(0.5f);
            emblem.Save.onClick.Invoke();
            // The emblem step is done: its form closes and the colour comes next.
            Assert.False(emblem.Content.activeSelf);
            Assert.Equal(TutorialState.SelectColor, tutorial.GetCurrentState());
        }
    }
}
