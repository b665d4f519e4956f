using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start object of the first scene. It creates the managers once, hands each the others it
/// asks for, drives them every frame, and then takes the client through auth and the lobby login
/// into the game.
/// </summary>
internal class StartGameManager : MonoBehaviour
{
    public static StartGameManager Instance { get; private set; }

    private readonly List<IGameManager> managers = new List<IGameManager>();
    private ILogger logger;
    private AppConfig config;
    private PathBuilder pathBuilder;
    private ResourceManager resourceManager;
    private LocalizationManager localizationManager;
    private LoadingScreenControl loadingScreen;
    private GameObject localPush;
    private FormManager formManager;
    private SceneLoadingManager sceneLoadingManager;
    private ClientTransportManager transportManager;

    private void Awake()
    {
        Instance = this;
        CreateServices();
        CreateSession();
    }

    /// <summary>
    /// Once the language set is loaded, the lobby is started and the game is entered.
    /// </summary>
    private IEnumerator Start()
    {
        while (!localizationManager.Ready)
        {
            yield return null;
        }

        LobbyManager.Instance.Start(LoginManager.Instance.Login);
    }

    /// <summary>
    /// What lives as long as the app: the settings, the logger, paths, resources and localization.
    /// </summary>
    private void CreateServices()
    {
        config = new AppConfig();
        logger = config.SosEnabled ? new SosLogger(config) : (ILogger)new UnityLogger();
        ILogger.Instance = logger;
        logger.Init();

        pathBuilder = new PathBuilder(false, false, config);
        config.Version = new BuildVersionReader(pathBuilder).Read();
        resourceManager = new ResourceManager(config, logger);
        localizationManager = new LocalizationManager(resourceManager, pathBuilder, config, logger);
        localizationManager.InitSystemLanguage(config.Settings.Language);
        managers.Add(resourceManager);
        resourceManager.Start();
    }

    /// <summary>
    /// What a restart makes anew: the loading screen, the game's managers and forms, and the
    /// connection to the servers.
    /// </summary>
    private void CreateSession()
    {
        loadingScreen = new GameObject("LoadingRoot").AddComponent<LoadingScreenControl>();
        loadingScreen.SetVisible(true);

        var fxManager = new FxManager(resourceManager, pathBuilder, logger, config);
        var islandBuildingManager = new IslandBuildingManager(resourceManager, pathBuilder, logger, config, fxManager);
        var inAppManager = new InAppPurchaseManager(logger, config);
        var adsManager = new AdsManager(logger);
        formManager = new FormManager(resourceManager, pathBuilder, logger, config, fxManager, localizationManager, loadingScreen,
            islandBuildingManager, new TutorialManager(), new SoundManager(), inAppManager, adsManager);
        FormManager.Set(formManager);
        sceneLoadingManager = new SceneLoadingManager(resourceManager, formManager, fxManager, pathBuilder, config, logger);

        transportManager = gameObject.AddComponent<ClientTransportManager>();
        ClientTransportManager.Set(transportManager);
        transportManager.Init(logger, config, PlayerData.DeviceUniqueId(), pathBuilder);
        transportManager.CreateComponentTransport();
        transportManager.SetLocalizationManager(localizationManager);
        transportManager.OnConnectionError += OnConnectionError;

        IslandCollection.Instance = new IslandCollection(resourceManager, pathBuilder);
        IslandCollection.Instance.fxManager = fxManager;
        DragonsManager.Instance = new DragonsManager();
        SpecialEventManager.Instance = new SpecialEventManager();
        RatingManager.SetConfig(config);
        TournamentsManager.SetConfig(config);
        SpecialEventRatingManager.SetConfig(config);
        gameObject.AddComponent<RatingManager>();
        gameObject.AddComponent<TournamentsManager>();
        gameObject.AddComponent<SpecialEventRatingManager>();
        localPush = new GameObject("LocalPush");
        localPush.AddComponent<LocalPush.LocalPushController>();

        var sessionManagers = new IGameManager[]
        {
            fxManager, islandBuildingManager, inAppManager, adsManager, formManager, new SaleManager(logger, config, pathBuilder)
        };
        managers.AddRange(sessionManagers);
        foreach (var manager in sessionManagers)
        {
            manager.Start();
        }

        new LobbyManager(transportManager);
        new LoginManager(formManager, sceneLoadingManager);
        RestartSocialNetworkManager();
    }

    private void Update()
    {
        foreach (var manager in managers)
        {
            manager.Update();
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        foreach (var manager in managers)
        {
            manager.OnFocus(focus);
        }
    }

    private void OnConnectionError(string message)
    {
        if (loadingScreen.Form != LoadingScreenControl.LoginForm.CantConnect)
        {
            logger.Send("Connection error: " + message, ErrorLevel.warning);
            formManager.ShowLoginFormAndCantConnetc();
        }
    }

    /// <summary>
    /// Leaves the game as a reload of the start scene does: the lobby scene and its forms are
    /// unloaded, the session's managers and the connection are made anew, and the next
    /// LobbyManager.Start goes through auth and the lobby login again.
    /// </summary>
    public void Restart()
    {
        sceneLoadingManager.Dispose();
        managers.RemoveRange(1, managers.Count - 1);
        DestroyImmediate(loadingScreen.gameObject);
        DestroyImmediate(localPush);
        DestroyImmediate(GetComponent<RatingManager>());
        DestroyImmediate(GetComponent<TournamentsManager>());
        DestroyImmediate(GetComponent<SpecialEventRatingManager>());
        transportManager.Destroy();
        DestroyImmediate(transportManager);
        ClientTransportManager.TransportInited = false;
        CreateSession();
    }

    public void RestartSocialNetworkManager()
    {
        var socialNetworkManager = new SocialNetworkManager(logger, new FacebookSocialNetwork(logger));
        SocialNetworkManager.Set(socialNetworkManager);
        socialNetworkManager.Start();
    }

    public void Timer(float seconds, Action action)
    {
        StartCoroutine(WaitRoutine(seconds, () => true, action));
    }

    public void WaitCondition(Func<bool> condition, Action action)
    {
        StartCoroutine(WaitRoutine(0f, condition, action));
    }

    private IEnumerator WaitRoutine(float seconds, Func<bool> condition, Action action)
    {
        if (seconds > 0f)
        {
            yield return new WaitForSeconds(seconds);
        }

        while (!condition())
        {
            yield return null;
        }

        action();
    }
}
