using UnityEngine;

/// <summary>
/// Enters the game once the lobby has accepted the login: asks for the game data and loads the
/// lobby scene behind the loading screen, then shows the lobby, or the tutorial while it is not
/// complete.
/// </summary>
internal class LoginManager
{
    public static LoginManager Instance { get; private set; }

    private readonly FormManager formManager;
    private readonly SceneLoadingManager sceneLoadingManager;
    private static GameAnalytics gameAnalytics;

    public LoginManager(FormManager formManager, SceneLoadingManager sceneLoadingManager)
    {
        this.formManager = formManager;
        this.sceneLoadingManager = sceneLoadingManager;
        Instance = this;
    }

    public void Login()
    {
        if (gameAnalytics == null)
        {
            // The analytics session opens once per run, for the player the lobby has just logged in.
            gameAnalytics = new GameObject("GameAnalytics").AddComponent<GameAnalytics>();
            gameAnalytics.Init(formManager.AppConfig, ILogger.Instance, PlayerData.login, PlayerData.playerName.Length == 0);
        }

        formManager.ShowLoadingScreen();
        ClientTransportManager.SendCommand("gameData");
        sceneLoadingManager.StartLoading();
        StartGameManager.Instance.WaitCondition(sceneLoadingManager.IsReady, EnterLobby);
    }

    private void EnterLobby()
    {
        if (formManager.isTutorialComplete)
        {
            // The boxes are in now: the one queued before them opens, and those the lobby opens
            // next show over it.
            formManager.IsMessageBoxReady = true;
            formManager.ShowLobbyForms();
            return;
        }

        // The tutorial form acts on a change of state, so a new player's first state is reached
        // by moving on from None, and a saved one is sent to the form again.
        formManager.ShowTutorialForm();
        var tutorial = TutorialManager.Instance;
        if (tutorial.GetCurrentState() == TutorialState.None)
        {
            tutorial.IncrimentPhase();
        }
        else
        {
            tutorial.SetStateTutorial(tutorial.GetCurrentState());
        }
    }

    /// <summary>
    /// A social network login succeeded: the lobby links the account, then the game is entered.
    /// </summary>
    public void onLoginCompleted(object sender, SocialEventArgs e)
    {
        ILogger.Instance.Send("Social login completed: " + e.LoginId, ErrorLevel.info);
        ClientTransportManager.SendCommand("fblogin", e.LoginId);
        Login();
    }
}
