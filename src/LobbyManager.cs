using System;

/// <summary>
/// Takes the client from the auth server to the lobby: Start asks the auth server for a game
/// server, moves the transport on to the lobby once auth is ready, and calls the given callback
/// when the lobby has answered the login.
/// </summary>
internal class LobbyManager
{
    public static LobbyManager Instance { get; private set; }

    private readonly ClientTransportManager transport;
    private Action onAuthorized;

    public LobbyManager(ClientTransportManager transport)
    {
        this.transport = transport;
        this.transport.OnAuthReady += OnAuthReady;
        Instance = this;
    }

    public void Start(Action onAuthorized)
    {
        this.onAuthorized = onAuthorized;
        transport.StartAuth();
    }

    private void OnAuthReady(object sender, EventArgs e)
    {
        transport.StartLobby();
    }

    /// <summary>
    /// The lobby answered the login; the callback given to Start runs once.
    /// </summary>
    public void Authorized()
    {
        var callback = onAuthorized;
        onAuthorized = null;
        if (callback != null)
        {
            callback();
        }
    }
}
