using UnityEngine;

/// <summary>
/// Enters the game once the lobby has accepted the login: asks for the game data and loads the
/// lobby scene behind the loading screen.
/// </summary>
internal class LoginManager
{
    public static LoginManager Instance { get; private set; }

    private readonly FormManager formManager;
    private readonly SceneLoadingManager sceneLoadingManager;

    public LoginManager(FormManager formManager, SceneLoadingManager sceneLoadingManager)
    {
        this.formManager = formManager;
        this.sceneLoadingManager = sceneLoadingManager;
        Instance = this;
    }

    public void Login()
    {
        formManager.ShowLoadingScreen();
        ClientTransportManager.SendCommand("gameData");
        sceneLoadingManager.StartLoading();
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
