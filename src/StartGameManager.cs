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
    private FormManager formManager;
    private SceneLoadingManager sceneLoadingManager;
    private ClientTransportManager transportManager;

    private void Awake()
    {
        Instance = this;
        CreateManagers();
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

    private void CreateManagers()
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
        new GameObject("LocalPush").AddComponent<LocalPush.LocalPushController>();

        managers.AddRange(new IGameManager[]
        {
            resourceManager, fxManager, islandBuildingManager, inAppManager, adsManager, formManager,
            new SaleManager(logger, config, pathBuilder)
        });
        foreach (var manager in managers)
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
    /// Leaves the lobby: the scene and its forms are unloaded and the login is cleared, so the
    /// next LobbyManager.Start goes through auth again.
    /// </summary>
    public void Restart()
    {
        sceneLoadingManager.Dispose();
        transportManager.Init(logger, config, PlayerData.DeviceUniqueId(), pathBuilder);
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
