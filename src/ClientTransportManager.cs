/*
 * Moves the client through a connection state machine polled in Update. In Auth it attaches an
 * AuthServerConnector to this GameObject and waits for its success or failure callback. In Lobby
 * it registers handlers on the Transport component and starts it with the login data stored by the
 * auth callback. Callers call Init, then CreateComponentTransport and StartAuth, and call
 * StartLobby only after login data exists. Failures record a message key and a deadline. While in
 * LogicError the localized message goes to listeners until that deadline passes, then the state
 * returns to Auth. A static instance and a static SendCommand forward commands to the Transport
 * once it is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Events;
using UnityEngine;

#region Network methods of client


internal class ClientTransportManager : MonoBehaviour
{
    private const int _SECURITY_PREFETCH_PORT = 843;
    /// <summary>
    /// Seconds that LogicError lasts after connectionError before Update moves back to Auth.
    /// </summary>
    private const float WAIT_TIME = 3f;
    private AppConfig _cfg;
    private string _deviceUniqId = string.Empty;
    /// <summary>
    /// Key chosen by connectionError; Update looks it up in _errorMessages while in LogicError.
    /// </summary>
    private string _lastMessageKey = string.Empty;
    /// <summary>
    /// Fallback English text keyed by error key. Once localization is ready, Update replaces each
    /// value with the translation of its own key, so the keys also serve as localization keys.
    /// </summary>
    private Dictionary<string, string> _errorMessages = new Dictionary<string, string>
    {
        {"max_lobby_online", "The server is overloaded, come back later"},
        {"old_version", "Please update your client, you have old version"},
        {"auth_server_logic_error", "Auth server logic error, please contact support"},
        {"error_servers", "No game servers available, please come back later"},
        {"lobby_enter_error", "Lobby enter error, please contact support"},
        {"instance_enter_error", "Instance enter error, please contact support"},
        {"no_connection", "No connection to the server, please check your network"}
    };

    private ILogger _logger;
    private PathBuilder _pathBuilder;
    private PlayerLoginData _playerLoginData;
    private State _state = State.Idle;
    public event ConnectionErrorHandler OnConnectionError;
    public event EventHandler OnNetworkProblems;
    public event EventHandler OnAuthReady;
    public event EventHandler OnAuthError;

    /// <summary>
    /// Static, so it is shared across instances. Set once Transport.Init has run; it gates both the
    /// one-time registration in the Lobby branch and the static SendCommand.
    /// </summary>
    public static bool TransportInited = false;
    /// <summary>
    /// Built during Auth from the device id plus the configured login prefix, only while empty. It
    /// is passed to Transport.Init, which sends it with the first "login" command, and is then
    /// cleared.
    /// </summary>
    public static string OldLoginId = string.Empty;
    private static ClientTransportManager instance = null;
    static readonly object[] emptyParam = new object[0];

    public PlayerLoginData LoginData
    {
        get { return _playerLoginData; }
        set { _playerLoginData = value; }
    }

    LocalizationManager _localizationManager;
    bool _localizationWasInited = false;
    /// <summary>
    /// Time.time deadline set by connectionError; LogicError ends on the first frame after it.
    /// </summary>
    float stateWaitTime;

    void Update()
    {
        // The translation pass runs once, on the first frame the manager reports Ready.
        if ( _localizationManager != null && _localizationManager.Ready && !_localizationWasInited )
        {
            _localizationWasInited = true;

            // Goes over a copy of the keys: on Mono, setting a value while enumerating the
            // dictionary's own Keys breaks the enumeration.
            foreach ( var key in new List<string>(_errorMessages.Keys) )
                _errorMessages[key] = _localizationManager.Translate(key);
        }

        switch (_state)
        {
            case State.Auth:
                // A connector is created only while no login data exists and none is attached, so
                // later Auth frames don't start a second request. Once it reports back,
                // disposeAuthServiceConnector removes it, so a later Auth frame can start a fresh
                // request if login data is still null.
                if (_playerLoginData == null)
                {
                    var dataSourcesConnector = gameObject.GetComponent<AuthServerConnector>();
                    if (dataSourcesConnector == null)
                    {
                        dataSourcesConnector = gameObject.AddComponent<AuthServerConnector>();
                        // The handlers are subscribed before Connect, so a result raised from
                        // within Connect still reaches them.
                        dataSourcesConnector.OnAuthRequesSuccess += connectorOnAuthRequesSuccess;
                        dataSourcesConnector.OnAuthRequestFailed += connectorOnAuthRequestFailed;
                        dataSourcesConnector.Connect(_logger, _deviceUniqId, _cfg.AuthServerUrl, _cfg.Version,
                                                     _cfg.LoginExternId, _cfg.ApiVersion,
                                                     SystemLanguageUtils.LocalCodeIDToISO(_cfg.Settings.Language),
                                                     _cfg.OS);

                        if (String.IsNullOrEmpty(OldLoginId))
                        {
                            OldLoginId = PlayerData.DeviceUniqueId() + _cfg.LoginPrefix;
                        }
                    }
                }
                break;
            case State.Lobby:
                // AddCallback appends delegates, so this block must run only once per
                // TransportInited. It also needs CreateComponentTransport to have set Transport
                // first.
                if (_playerLoginData != null && !TransportInited)
                {
                    Transport.AddCallback("login", OnLogin);
                    Transport.AddCallback("getTutorialStates", OnTutorialStates);
                    Transport.AddCallback("ResourceUrls", OnResourcePaths);
                    Transport.Init(_logger, _playerLoginData, OldLoginId);
                    // Cleared after use, so the replacement id goes out only with this first
                    // login.
                    OldLoginId = string.Empty;
                    TransportInited = true;
                }
                break;
            case State.LogicError:
                // Raised every frame for as long as the state lasts, not once. A kick before any
                // error has no message key, and passes a null message.
                string message;
                _errorMessages.TryGetValue(_lastMessageKey, out message);
                if (OnConnectionError != null)
                    OnConnectionError.Invoke(message);

                // Example: connectionError at Time.time 10 sets the deadline to 13. Frames up to
                // 13 keep raising the error, and the first frame after 13 returns to Auth, which
                // starts a new request only if login data is null.
                if (Time.time > stateWaitTime) _state = State.Auth;
                break;
            case State.Idle:
                break;
        }
    }


    /// <summary>
    /// Returns the id given to Init; an empty id is logged as a warning but still returned.
    /// </summary>
    public string GetLoginName()
    {
        if (String.IsNullOrEmpty(_deviceUniqId)) ILogger.Instance.Send("deviceUniqId is null or empty", ErrorLevel.warning);
        return _deviceUniqId;
    }

    public static ClientTransportManager Instance { get { return instance; } }

    /// <summary>
    /// Stores the instance read by Instance and by the static SendCommand; Destroy clears it.
    /// </summary>
    public static void Set(ClientTransportManager theInstance)
    {
        instance = theInstance;
    }

    public Transport Transport { get; private set; }

    public static void SendCommand(string command)
    {
        SendCommand(command, emptyParam);
    }

    /// <summary>
    /// Drops the command silently unless an instance is set and the transport was initialized in
    /// the Lobby branch.
    /// </summary>
    public static void SendCommand(string command, params object[] param)
    {
        if (instance != null && TransportInited)
            instance.Transport.SendCommand(command, param);
    }

    /// <summary>
    /// Resets login data to null, so the next Auth state requests fresh credentials.
    /// </summary>
    public void Init(ILogger logger, AppConfig cfg, string deviceUniqId, PathBuilder pathBuilder)
    {
        _deviceUniqId = deviceUniqId;
        _cfg = cfg;
        _logger = logger;
        _pathBuilder = pathBuilder;
        LoginData = null;
    }

    /// <summary>
    /// Reuses a Transport already on this GameObject or adds one.
    /// </summary>
    public void CreateComponentTransport()
    {
        Transport = gameObject.GetComponent<Transport>();
        if (Transport == null)
        {
            Transport = gameObject.AddComponent<Transport>();
        }
    }

    public void SetLocalizationManager(LocalizationManager localizationManager)
    {
        _localizationManager = localizationManager;
    }

    /// <summary>
    /// Clears the tickets but keeps the login data object, so the Auth branch won't request new
    /// credentials. The message key and deadline stay as connectionError last set them.
    /// </summary>
    public void KickUser()
    {
        if (_playerLoginData != null)
        {
            // clear ticket information
            _playerLoginData.InstanceTicket = string.Empty;
            _playerLoginData.LobbyTicket = string.Empty;
        }
        _state = State.LogicError;
    }

    public void StartAuth()
    {
        if (String.IsNullOrEmpty(_deviceUniqId))
        {
            throw new Exception("ClientTransportManager->StartAuth was not inited correctly !!!");
        }

        _state = State.Auth;
        MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("TechFlow", "TryConnect", null);
        MonoSingleton<AnalyticsManager>.instance.SendEventD2D("TechFlow", new Hashtable { { "TryConnect", string.Empty } });
    }

    /// <summary>
    /// Login data is normally stored by connectorOnAuthRequesSuccess.
    /// </summary>
    public void StartLobby()
    {
        if (_playerLoginData == null)
        {
            throw new Exception("ClientTransportManager->StartLobby was not inited correctly !!!");
        }

        _state = State.Lobby;
    }

    /// <summary>
    /// Update has no case for WaitForExit, so nothing runs per frame in this state.
    /// </summary>
    public void StartWaitingForExit()
    {
        _state = State.WaitForExit;
    }

    #region Logic

    /// <summary>
    /// Reports network problems first, then removes the connector, then maps the error to a message
    /// key, with unmapped errors falling to auth_server_logic_error. OldAPIVersion instead shows
    /// the update prompt and moves to WaitForExit, returning without entering LogicError or raising
    /// OnAuthError.
    /// </summary>
    private void connectorOnAuthRequestFailed(AuthServerConnector sender, AuthServerConnector.Errors authError)
    {
        if (OnNetworkProblems != null)
            OnNetworkProblems.Invoke(this, EventArgs.Empty);

        disposeAuthServiceConnector(sender);
        var messageKey = string.Empty;
        switch (authError)
        {
            case AuthServerConnector.Errors.MaxLobbyOnline:
                messageKey = "max_lobby_online";
                break;

            case AuthServerConnector.Errors.NoGameServersAvailable:
                messageKey = "error_servers";
                break;
            case AuthServerConnector.Errors.ServiceNotAvailable:
                messageKey = "no_connection";
                break;

            case AuthServerConnector.Errors.OldAPIVersion:
                ILogger.Instance.Send("connectorOnAuthRequestFailed, OldAPIVersion. Show alert!");
                GUIUtils.NativeConfirmUpdatePopup.Show(delegate (bool ok) 
                {
                    if (ok)
                    {
                        Application.OpenURL(_cfg.StoreUrl);
                        StartGameManager.Instance.Timer(1, delegate { Application.Quit(); });
                    }
                    else
                    {
                        Application.Quit();
                    }
                });
                StartWaitingForExit();
                return;

            default:
                messageKey = "auth_server_logic_error";
                break;
        }
        connectionError(messageKey);

        if (OnAuthError != null)
            OnAuthError.Invoke(this, EventArgs.Empty);
    }

    private void connectorOnAuthRequesSuccess(AuthServerConnector sender, PlayerLoginData playerLoginData)
    {
        _playerLoginData = playerLoginData;
        // The login data is stored before listeners run, so an OnAuthReady handler can call
        // StartLobby without it throwing.
        disposeAuthServiceConnector(sender);

        if (OnAuthReady != null)
            OnAuthReady.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Both handlers are unsubscribed before the component is destroyed, so the destroyed connector
    /// holds no references to this manager.
    /// </summary>
    private void disposeAuthServiceConnector(AuthServerConnector authConnector)
    {
        authConnector.OnAuthRequesSuccess -= connectorOnAuthRequesSuccess;
        authConnector.OnAuthRequestFailed -= connectorOnAuthRequestFailed;
        Destroy(authConnector);
    }

    #region callbacks

    /// <summary>
    /// Builds a new condition list on each call and skips entries whose text doesn't parse as an
    /// int. The current init state is passed as the fallback for a missing "initialState".
    /// </summary>
    private void OnTutorialStates(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
            return;

        var json = cmd.Body as Hashtable;
        if (json != null)
        {
            var jsonConditionList = json.TryGet("condList", new ArrayList());
            TutorialConditionList = new List<int>();
            foreach (var cond in jsonConditionList)
            {
                var condEnum = 0;
                if (Int32.TryParse(cond.ToString(), out condEnum))
                {
                    TutorialConditionList.Add(condEnum);
                }
            }
            TutorialInitState = json.TryGet("initialState", TutorialInitState);
            TutorialManager.Instance.UpdateState(TutorialConditionList, TutorialInitState);
        }
    }

    /// <summary>
    /// The paths reach the path builder only when the body decodes as a JSON array; each element is
    /// cast to string.
    /// </summary>
    private void OnResourcePaths(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
            return;

        var resourceList = new List<string>();
        var json = cmd.Body as ArrayList;
        if (json != null)
        {
            for (var i = 0; i < json.Count; i++)
            {
                resourceList.Add((string)json[i]);
            }
            _pathBuilder.SetResourcePaths(resourceList);
        }
    }

    public int GetTutorialInitState()
    {
        return TutorialInitState;
    }

    public List<int> TutorialCondList()
    {
        return TutorialConditionList;
    }

    private List<int> TutorialConditionList;
    private int TutorialInitState;

    /// <summary>
    /// A non-numeric avatar id becomes "0" unless the social network login is active. GameEnter is
    /// sent whenever the JSON text is non-empty, even if the body isn't an object. Authorized is
    /// called in every case, including a null command.
    /// </summary>
    private void OnLogin(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var json = cmd.Body as Hashtable;

            if (json != null)
            {
                PlayerData.playerName = json.TryGet("playerName", string.Empty);
                PlayerData.avatarId = json.TryGet("avatar", string.Empty);
                PlayerData.shield = json.TryGet("shield", 0);
                FormManager.Instance.DragonColor = (DragonColorType) json.TryGet("color", 0);

                PlayerData.login = json.TryGet("id", string.Empty);
                PlayerData.loginId = json.TryGet("uid", string.Empty);

                int avatarNumber;
                if (!SocialNetworkManager.Instance.IsLoginned && !int.TryParse(PlayerData.avatarId, out avatarNumber))
                    PlayerData.avatarId = "0";

                MonoSingleton<AnalyticsManager>.instance.SetUserId(PlayerData.login);
                MonoSingleton<AnalyticsManager>.instance.SendGoogleEvent("Users", "ClientId", PlayerData.login, 0L);
                MonoSingleton<AnalyticsManager>.instance.SetCustomParams(new Dictionary<string, object>()
                {
                    { "playerName", PlayerData.playerName},
                    { "id", PlayerData.login },
                    { "uid", PlayerData.loginId }
                });
            }

            EventDispatcher.Send(EventId.GameEnter, PlayerData.loginId, SocialNetworkManager.Instance.GetFriends());
        }
        LobbyManager.Instance.Authorized();
    }

    #endregion callbacks

    /// <summary>
    /// Sets the deadline, key and state together; Update reads all three on the next frame.
    /// </summary>
    private void connectionError(string messageKey)
    {
        stateWaitTime = Time.time + WAIT_TIME;

        _lastMessageKey = messageKey;

        _state = State.LogicError;
    }

    /// <summary>
    /// Destroys the Transport at once and clears the static instance, which turns the static
    /// SendCommand into a no-op.
    /// </summary>
    public void Destroy()
    {
        DestroyImmediate(Transport);
        Transport = null;
        instance = null;
    }
    #endregion Logic

    ~ClientTransportManager()
    {
        ILogger.Instance.Send("~ClientTransportManager");
    }

    public enum State
    {
        Idle,           // 0 first call
        LogicError,     // 1 network logic error
        Auth,           // 2 auth server connection
        Lobby,          // 3 lobby server connection
        WaitForExit     // 4 wait for Exit command
    }

    public delegate void ConnectionErrorHandler(string message);
}

#endregion Network methods of client
