/*
 * Coordinates the lobby GUI: Start registers handlers for server commands, and those handlers keep
 * player, ads, banner and tutorial flags that the forms and menus read later. LoadScene first
 * requests the shared sprite and material bundles, then the GUI scene bundle; once the effects
 * manager is ready, Initialize attaches the scene root to the canvas, links sprites and fonts, and
 * builds every form from the per-scene factory into the forms dictionary. Each frame, Update
 * advances several small state machines in a fixed order: form transitions over the openedForms
 * stack, swipe gestures that move the camera between positions, hiding and reshowing of the
 * persistent scene forms, island moves, ad timers, banner rotation and roulette graphics. Message
 * boxes requested before IsMessageBoxReady turns true are held as one pending request chosen by
 * priority. Start must run before Initialize, because the factory is empty until CreateFactory
 * fills it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

/// <summary>
/// Reached through the static Instance once Set has stored one; passes the logger to the
/// IGameManager base and overrides its Start, Update, OnFocus and Dispose.
/// </summary>
internal class FormManager : IGameManager
{
    #region Consts
    /// <summary>
    /// Scene name that StartLoadingGuiAuth passes to LoadScene and that IsAuthGuiReady checks in
    /// the scenes dictionary.
    /// </summary>
    private const string AuthGuiName = "GuiAuth";
    /// <summary>
    /// Scene name that StartLoadingGuiTutorial loads as a Tutorial-type GUI scene.
    /// </summary>
    private const string TutorialGuiName = "GuiTutorial";
    private const string DRAGON_PVP_ICON_MASK = "Dragon_{0}{1}_pvp"; // example: Dragon_Attacking1_pvp
    /// <summary>
    /// Filled with the element name and the clamped level in GetDragonIconSprite; for example,
    /// element SuperGood at any level gives Icon_SuperGood1.
    /// </summary>
    private const string DRAGON_EMPTY_ICON_MASK = "Icon_{0}{1}";
    private const string DRAGON_ICON_MASK = "Dragon_{0}{1}"; // example: Dragon_Attacking1
    /// <summary>
    /// Filled with the element name in GetElementSprite to form the sprite key.
    /// </summary>
    private const string ELEMENT_ICON_MASK = "Element_{0}";
    /// <summary>
    /// Filled with the ability enum name in GetAbilitySprite; when no sprite has that name,
    /// GetAbilitySprite uses the sprite named ability.
    /// </summary>
    private const string ABILITY_ICON_MASK = "Ability_{0}";
    /// <summary>
    /// Longest time in seconds between press and release that SwipeUpdate accepts as a swipe; a
    /// slower drag over the same distance moves nothing.
    /// </summary>
    private const float SWIPE_TIME = 0.4f;
    /// <summary>
    /// Seconds that SceneFormsUpdate waits after a scene form finishes hiding before it shows the
    /// info panel, settings and scene selector again; sceneShowDelay is reset to this after each
    /// reshow.
    /// </summary>
    private const float SCENE_DELAY = 0.25f;
    #endregion
    /// <summary>
    /// Static lookups filled lazily by GetMainCamera, GetEventSystem and GetCanvas through
    /// GameObject.Find, so every instance shares them; Unity's == null check makes a destroyed
    /// object count as null and be looked up again.
    /// </summary>
    private static Camera Camera;
    private static EventSystem EventSystem;
    private static GameObject Canvas = null;
    #region Delegates
    /// <summary>
    /// Creates one form; CreateFactory stores lists of these per scene type, and Initialize calls
    /// each one while the scene is being set up.
    /// </summary>
    protected delegate GuiForm CreateFormHandler();
    /// <summary>
    /// Raised by the parameterless SwitchFullscreen with the resulting isFullScreen value.
    /// </summary>
    public delegate void FullScreenHandler(bool isFS);

    public event FullScreenHandler OnFullScreen;
    /// <summary>
    /// Callback type for WaitIslandBuildingSprites; it receives the island id once that island's
    /// building sprites are registered.
    /// </summary>
    public delegate void IslandSpritesHandler(int islandId);
    #endregion
    #region Fields
    /// <summary>
    /// Cached in ShowLobbyForms; until then it is null, and every helper that forwards to it does
    /// nothing.
    /// </summary>
    private RouletteForm rouletteForm;

    public int AttackCount { get; set; }

    private ShopForm shopForm;

    private SceneSelectorForm sceneSelectorForm;
    private InfoPanelForm infoPanelForm;
    private SettingsForm settingsForm;
    private MessageBox messageBox;
    private MessageBoxSmall messageBoxSmall;

    /// <summary>
    /// One form per FormType; Initialize skips a newly created form whose type is already present,
    /// Unload removes the forms of one scene type, and UnloadAll and Dispose clear the whole map.
    /// </summary>
    private Dictionary<FormType, GuiForm> forms = new Dictionary<FormType, GuiForm>();
    /// <summary>
    /// Stack of form types whose top entry is the current form; RegisterForm pushes, and
    /// OpenNextForm pops one entry and pushes one, so a transition replaces the top instead of
    /// growing the stack.
    /// </summary>
    private FormStack openedForms = new FormStack();
    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    protected AppConfig config;
    public AppConfig AppConfig { get {return config;} }
    private FxManager fxManager;
    private SoundManager soundManager;
    private LocalizationManager localizationManager;
    private LoadingScreenControl loadingScreen;
    private IslandBuildingManager islandBuildingManager;
    private TutorialManager tutorialManager;
    /// <summary>
    /// Last gameData command handled by OnGameData; GetLastGameData returns it, and it is null
    /// until the first one arrives.
    /// </summary>
    private Command lastGameData;
    /// <summary>
    /// Name given to the most recent LoadScene call; OnAtlasItemsReady loads this scene again as a
    /// Lobby scene once the atlas queue is empty.
    /// </summary>
    private string currentSceneName = string./*Gui*/Empty;

    private string inviteParam = string./*Gui*/Empty;
    private string publicParam = string./*Gui*/Empty;
    private string notifyParam = string./*Gui*/Empty;

    /// <summary>
    /// Player counters overwritten by each gameData command and exposed read-only through Gold,
    /// Spins, Level and Eggs; all are zero until the first command arrives.
    /// </summary>
    private long goldCount;
    private int spinsCount;
    private int level;
    private int eggs;

    /// <summary>
    /// Resource names that UnloadAll passes to resourceManager.Unload one by one before clearing
    /// the list.
    /// </summary>
    private List<string> resources = new List<string>();

    /// <summary>
    /// Created lazily by ImageLoaderUpdate as a component on the LoadingRoot object, with
    /// ImmediateInstantiate turned off.
    /// </summary>
    private UrlImageLoader ImageLoader;

    /// <summary>
    /// Set from the joinCommunity command; while it is false and the player is logged in,
    /// ShowLobbyForms may open the JoinCommunity message box.
    /// </summary>
    public bool IsPlayerJoinToCommunity;
    /// <summary>
    /// One-shot requests that Update turns into the LikeApp or TournamentsInfo message box, and
    /// then clears, the first time the camera is at the roulette with scene forms visible and the
    /// roulette idle.
    /// </summary>
    public bool ShowLikeAppOnRoulette;
    public bool ShowEngageTournamentOnRoulette;
    /// <summary>
    /// Set true by SetMainEnemyInfoState; while it is true, Update does not open the two roulette
    /// prompts above.
    /// </summary>
    public bool MainEnemyDragonMBInited;

    public InAppPurchaseManager InAppManager { get; private set; }
    public AdsManager Adsmanager { get; private set; }

    public bool SignsUpdated { get; set; }
    public bool IsRateApp { get; set; }
    public bool IsEngagedInTournament { get; set; }
    public bool IsNotificationDialogShowed { get; set; }

    /// <summary>
    /// Reports false in every case, whatever the breathEnable field holds.
    /// </summary>
    public bool BreathEnable
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Holds whatever instance Set last stored; it is null before the first Set call.
    /// </summary>
    public static FormManager Instance
    {
        get
        {
            return instance;
        }
    }

    public static void Set(FormManager theInstance)
    {
        instance = theInstance;
    }

    /// <summary>
    /// Mirrors the last value given to SetLoadingImageVisible; it starts as true.
    /// </summary>
    public bool IsLoadingImageVisible
    {
        get
        {
            return loadingImageVisible;
        }
    }

    /// <summary>
    /// Ads values parsed by OnAdsInfo; each one is zero when its key is missing from the adsinfo
    /// command.
    /// </summary>
    public int AdsSpinVideosAvailable { get; private set; }
    public int AdsGoldVideosAvailable { get; private set; }

    public int AdsSpinReward { get; private set; }
    public int AdsGoldReward { get; private set; }

    public int AdsSpinTimer { get; private set; }
    public int AdsGoldTimer { get; private set; }
    /// <summary>
    /// Local clock times computed as now plus the timer seconds when adsinfo arrives; for example,
    /// spin_ads_timer 90 sets AdsSpinTimerEnd 90 seconds ahead of receipt.
    /// </summary>
    public DateTime AdsSpinTimerEnd { get; private set; }
    public DateTime AdsGoldTimerEnd { get; private set; }

    public int AdsViewsForReward { get; private set; }
    public DailyBonusType AdsRewardType { get; private set; }
    /// <summary>
    /// AdsUpdate compares this with the current time, treating DateTime.MinValue as no pending
    /// reset.
    /// </summary>
    public DateTime AdsResetVideo { get; private set; }
    public bool AdsShowAfterFriends { get; set; }

    /// <summary>
    /// Banners keyed by name; ImageLoaderUpdate shows the one with the highest Priority and then
    /// sets its Priority to -1, and SetBannerImagePriority raises one again.
    /// </summary>
    private Dictionary<string, BannerImage> BannerImages = new Dictionary<string, BannerImage>();
    /// <summary>
    /// Assigned from outside; HideSceneForms, SceneFormsUpdate, OnExitMessage and Dispose call it
    /// without a null check, so it must be set before any of them runs.
    /// </summary>
    public SettingsFormController SettingsFormController;

    public long Gold
    {
        get
        {
            return goldCount;
        }
    }

    public int Spins
    {
        get
        {
            return spinsCount;
        }
    }

    public int Level
    {
        get
        {
            return level;
        }
    }

    public int Eggs
    {
        get
        {
            return eggs;
        }
    }

    /// <summary>
    /// Progress value from the freePrincess command's Id key, 100 when the key is missing; -1
    /// selects the princess_1 banner, 0 to 4 princess_2, and 5 princess_3.
    /// </summary>
    public int PrincessProgress { get; private set; }

    /// <summary>
    /// Set true by ShowTutorialForm and false by HideTutorialForm, only when the tutorial form
    /// exists.
    /// </summary>
    public bool IsTutorialFormShow;
    public bool IsKeyConfigEditing;

    private Dictionary<int, Sprite> SmallRankIcons = new Dictionary<int, Sprite>();

    public bool IsShowBonus;
    public bool IsShowTomorrowBonus = true;

    public bool IsShowTournamentInfo;
    public bool IsShowNewPlayerReward;

    public bool IsNewsFormTriggered;
    /// <summary>
    /// Record for one loaded GUI scene: its scene type, its load state, and the root object that
    /// Initialize stores and that Unload or UnloadAll destroys.
    /// </summary>
    private class SceneDesc
    {
        public GuiSceneType Type { get; set; }
        public SceneState State { get; set; }
        public GameObject Root { get; set; }
    }

    /// <summary>
    /// Scene records keyed by scene name; SetState creates an entry, and Unload and UnloadAll
    /// remove entries.
    /// </summary>
    private Dictionary<string, SceneDesc> scenes = new Dictionary<string, SceneDesc>();
    /// <summary>
    /// Per scene type, the inactive template objects found under FrameRoot, keyed by object name;
    /// GetFrame hands out clones of them.
    /// </summary>
    private Dictionary<GuiSceneType, Dictionary<string, GameObject>> frames = new Dictionary<GuiSceneType, Dictionary<string, GameObject>>();
    /// <summary>
    /// Per scene type, the creators Initialize runs; CreateFactory fills only the Lobby entry, so
    /// scenes of other types get no forms.
    /// </summary>
    private Dictionary<GuiSceneType, List<CreateFormHandler>> factory = new Dictionary<GuiSceneType, List<CreateFormHandler>>();
    /// <summary>
    /// Load states: LoadScene sets Loading, OnGuiSceneReady sets Ready, and OnGuiSceneError sets
    /// Failed; CanLoad allows a new load only for WaitLoading or Failed, or when the name has no
    /// entry.
    /// </summary>
    private enum SceneState
    {
        WaitLoading,
        Loading,
        Ready,
        Failed,
    }

    /// <summary>
    /// Sprites from the icons and common bundles, keyed by sprite name; whether it is empty also
    /// decides whether LoadPersistentItems requests the bundles and what AreLobbyItemsReady
    /// returns.
    /// </summary>
    private Dictionary<string, Sprite> spriteItems = new Dictionary<string, Sprite>();
    /// <summary>
    /// Building sprites per island id, registered by SetUiIslandElements and removed by
    /// ClearIslandBuildingSprite.
    /// </summary>
    private Dictionary<int, IslandSprites> shopItems = new Dictionary<int, IslandSprites>();
    /// <summary>
    /// One waiting callback per island id; a second WaitIslandBuildingSprites call for the same
    /// island replaces the first.
    /// </summary>
    private Dictionary<int, IslandSpritesHandler> waitIslandSpritesHandlers = new Dictionary<int, IslandSpritesHandler>();
    /// <summary>
    /// Materials from the alpha bundle keyed by material name; CorrectAlphaMaterial looks them up
    /// by the sprite's texture name, and LinkSprites by the sprite sheet name.
    /// </summary>
    private Dictionary<string, Material> spriteMaterials = new Dictionary<string, Material>();
    /// <summary>
    /// Replaced as a whole by SetDictShieldSprites and read by GetShieldSprite.
    /// </summary>
    private Dictionary<string, Sprite> shieldSprites = new Dictionary<string, Sprite>();

    private bool needAnimateFullScreen = true;
    /// <summary>
    /// Window size that FullScreenOn saves before switching and that FullScreenOff restores.
    /// </summary>
    private Resolution prev = new Resolution();
    private bool isFullScreen;
    /// <summary>
    /// When set, OnFocus switches to fullscreen once, on the next gain of focus;
    /// SwitchFullscreen(bool) clears it when the screen size differs from the desktop resolution.
    /// </summary>
    private bool forceFullScreen;
    /// <summary>
    /// Starts true and is set true again by UpdateLocalization; Update hides the loading image only
    /// while this is false.
    /// </summary>
    private bool isLocalizatorReiniting = true;
    private bool isLocalizatorIniting = true;
    /// <summary>
    /// Once true, Update stops calling LoadingImageUpdate; isLoading is cleared after the one-time
    /// loading-image hide in Update.
    /// </summary>
    private bool isLoadingComplete;
    private bool isLoading = true;
    /// <summary>
    /// Set at the end of ShowLobbyForms, which then returns early on later calls; it also gates
    /// banner rotation, the news form trigger and the princess banner change in OnFreePrincess.
    /// </summary>
    private bool isLobbyFormShown;
    /// <summary>
    /// From the fblogin command's connected key; while false and logged in, ShowLobbyForms opens
    /// the FacebookConnected message box.
    /// </summary>
    private bool isFbConnectFirstTime;

    public bool IsLobbyFormShown
    {
        get
        {
            return isLobbyFormShown;
        }
    }

    /// <summary>
    /// State for LoadingImageUpdate: percentFake is the extra progress added while the real
    /// percentage stalls, and it grows by one step at most every percentIncrementTime seconds;
    /// oldPercent holds the last computed value.
    /// </summary>
    private int percentFake = 0;
    private float lastTimeUpdate = 0f;
    private float percentIncrementTime = 3f;
    private int oldPercent = 0;

    public List<int> groupMembersIds = new List<int>();

    private bool loadingImageVisible = true;

    /// <summary>
    /// Set by StartLoadingGuiTutorial together with the tutorial scene load.
    /// </summary>
    private bool needShowTutorial;
    /// <summary>
    /// While true, SwipeUpdate and MoveToScene do nothing, and HideSceneForms and ShowSceneForms
    /// refuse any request for a specific form type.
    /// </summary>
    public bool isIslandReady;
    public bool AllFriendsInvited;

    private bool needGoInstanceRightAway;
    private bool showSalePrices;

    public bool guiResHD = true;
    private bool breathEnable = true;
    private static FormManager instance;

    public bool FromInvasionRouletteSector;

    /// <summary>
    /// Set by OnFormOpen and cleared by FormUpdate when the new top form stops animating; while
    /// set, swipes and the news form trigger wait, and the EventSystem stays disabled.
    /// </summary>
    private bool isInTransition;
    /// <summary>
    /// True from the start of an island load until its ready handler runs; SwipeUpdate ignores
    /// input meanwhile.
    /// </summary>
    private bool isSwipeLoadActive;
    /// <summary>
    /// Pending request for RouletteGraphicUpdate: the first field says a request exists, the second
    /// says whether to show or hide.
    /// </summary>
    private bool isRouleteGraphicInited;
    private bool showRouleteGraphic;
    #endregion

    /// <summary>
    /// Runs on the login command: registers the errorCommand handler, sends the ppoints command
    /// with the configured OS and "usd", and reports LoginSuccess to analytics when the service
    /// exists; any exception is logged as a warning, so it does not reach the transport.
    /// </summary>
    private void OnLogin(Command cmd)
    {
        try
        {
            // Registered here rather than in Start, so login errors are handled only after a
            // successful login; OnErrorCommand removes this handler again when it restarts the
            // session.
            ClientTransportManager.Instance.Transport.AddCallback("errorCommand", new CommandHandler(OnErrorCommand));
            ClientTransportManager.SendCommand("ppoints", config.OS, "usd");

            var service = AnalyticsManager.instance;
            if (service != null)
            {
                service.SendFlowEvent("TechFlow", "LoginSuccess");
                service.SendEventD2D("TechFlow", new Hashtable { { "LoginSuccess", string.Empty } });
            }
        }
        catch (Exception e)
        {
            if (this.Logger != null && e != null)
                this.Logger.Send(e.ToString(), ErrorLevel.warning);
        }
    }

    /// <summary>
    /// Same guard used by the other command handlers: a null command, empty Json or a body that is
    /// not a Hashtable leaves state unchanged; a missing key reads as false.
    /// </summary>
    private void OnJoinCommunity(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var body = cmd.Body as Hashtable;
        if (body == null)
        {
            return;
        }

        IsPlayerJoinToCommunity = body.TryGet("IsPlayerJoinToCommunity", false);
    }

    /// <summary>
    /// Reacts only to the exact info text shown; other error commands are ignored. It then
    /// unregisters itself, shows the empty login form, restarts the game manager and starts the
    /// lobby with the current login, in that order.
    /// </summary>
    private void OnErrorCommand(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var body = cmd.Body as Hashtable;
        if (body == null)
        {
            return;
        }

        string info = body.TryGet<string>("info", string.Empty);
        if (info == "login by ticket not found")
        {
            ClientTransportManager.Instance.Transport.RemoveCallback("errorCommand", new CommandHandler(OnErrorCommand));
            ShowEmptyLoginForm();
            StartGameManager.Instance.Restart();
            LobbyManager.Instance.Start(LoginManager.Instance.Login);
        }
    }

    /// <summary>
    /// Adds a BannerImage for each entry of the array body; foreach casts every element to
    /// Hashtable, and entries whose parsed Name is empty are skipped.
    /// </summary>
    private void OnBannerImages(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as ArrayList;
        if (data == null)
        {
            return;
        }

        foreach (Hashtable item in data)
        {
            BannerImage bannerImage = new BannerImage(item);
            if (!string.IsNullOrEmpty(bannerImage.Name))
            {
                BannerImages.Add(bannerImage.Name, bannerImage);
            }
        }
    }

    /// <summary>
    /// Copies the ads counters, reward type and timers from the command; each missing key becomes
    /// 0, and the reward type integer is cast directly to DailyBonusType.
    /// </summary>
    private void OnAdsInfo(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        AdsSpinVideosAvailable = data.TryGet("spin_ads_available", 0);
        AdsGoldVideosAvailable = data.TryGet("gold_ads_available", 0);
        AdsViewsForReward = data.TryGet("views_for_reward_left", 0);
        int dailyBonusType = data.TryGet("ads_reward_type", 0);
        AdsRewardType = (DailyBonusType)dailyBonusType;
        int dailyBonusTypeCount = data.TryGet("ads_reward_count", 0);

        AdsSpinTimer = data.TryGet("spin_ads_timer", 0);
        AdsGoldTimer = data.TryGet("gold_ads_timer", 0);

        AdsSpinTimerEnd = System.DateTime.Now.Add(TimeSpan.FromSeconds(AdsSpinTimer));
        AdsGoldTimerEnd = System.DateTime.Now.Add(TimeSpan.FromSeconds(AdsGoldTimer));

        AdsSpinReward = data.TryGet("ads_spin_reward", 0);
        AdsGoldReward = data.TryGet("ads_gold_reward", 0);
    }

    /// <summary>
    /// Builds one notification line from every reward in the array and reports the amounts to
    /// analytics. Two rewards, Spin 5 then Gold 100, give "5 " + Translate("spin_ads") + " " +
    /// Translate("and") + " 100$". The spin and gold icons go in the first slot, attack and shield
    /// icons in the second, and a later reward of the same slot overwrites an earlier one.
    /// </summary>
    private void OnViewAdsVideo(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as ArrayList;
        if (data == null)
        {
            return;
        }

        Hashtable analyticsHashTable = new Hashtable { { "Action", "RewardReceived" } };
        string notifyHeader = string.Empty;
        string icon1 = string.Empty;
        string icon2 = string.Empty;

        foreach (var reward in data)
        {
            Hashtable rewardHashTable = reward as Hashtable;

            int dailyBonusTypeCount = rewardHashTable.TryGet("rewardAmount", 0);
            int dailyBonusType = rewardHashTable.TryGet("rewardType", 0);
            DailyBonusType rewardType = (DailyBonusType)dailyBonusType;

            // The translated joiner goes in only before the second and later rewards, so a single
            // reward gets no "and".
            if (!string.IsNullOrEmpty(notifyHeader))
            {
                notifyHeader += " " + localizationManager.Translate("and") + " ";
            }

            notifyHeader += dailyBonusTypeCount;
            switch (rewardType)
            {
                case DailyBonusType.Attack:
                    notifyHeader += " " + localizationManager.Translate("attack_ads");
                    icon2 = "icon_roulette_attack";
                    break;
                case DailyBonusType.BlueShield:
                case DailyBonusType.RedShield:
                case DailyBonusType.GoldShield:
                    notifyHeader += " " + localizationManager.Translate("defence_ads");
                    icon2 = "shield_icon_attack";
                    break;
                case DailyBonusType.Spin:
                    notifyHeader += " " + localizationManager.Translate("spin_ads");
                    icon1 = "icon_roulette_spin";
                    break;
                case DailyBonusType.Gold:
                    // Gold amounts get a dollar sign instead of a translated word; types not
                    // listed in the switch add only the number.
                    notifyHeader += "$";
                    icon1 = "icon_roulette_gold";
                    break;
            }
            analyticsHashTable.Add(rewardType.ToString(), dailyBonusTypeCount);
        }
        AnalyticsManager.instance.SendEventD2D("AdsFlow", analyticsHashTable);

        // The notify form opens only when at least one reward was added to the header.
        if (!string.IsNullOrEmpty(notifyHeader))
        {
            this.ShowNotifyForm(notifyHeader, icon1, icon2);
        }
    }

    public DragonColorType DragonColor = DragonColorType.LemonLime;
    /// <summary>
    /// Stores the colour index from setDragonColor; a missing key gives index 0, and
    /// SetDragonColor(FxBehaviour) later applies the stored colour.
    /// </summary>
    private void OnSetDragonColor(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        int dragonColorIndex = data.TryGet("setDragonColor", 0);
        DragonColor = (DragonColorType)dragonColorIndex;
    }

    private void OnNotificationDialogShowed(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        IsNotificationDialogShowed = data.TryGet("IsDialogShowed", false);
    }

    /// <summary>
    /// Updates the player counters, rebuilds BonusEggs, forwards the command to every registered
    /// form, reports level-ups, saves the level, submits it as a score and keeps the command for
    /// GetLastGameData.
    /// </summary>
    private void OnGameData(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        // sgold arrives as a string and is parsed into a long; the other counters default to 0
        // when missing.
        goldCount = long.Parse(data.TryGet<string>("sgold", string.Empty));
        spinsCount = data.TryGet("spinCount", 0);
        level = data.TryGet("level", 0);
        eggs = data.TryGet("eggs", 0);

        // Cleared on every gameData so the list reflects only the latest command; a body without
        // bonusEggs leaves it empty, and "3,7" becomes 3 and 7 through Convert.ToInt16.
        BonusEggs.Clear();
        if (data.Contains("bonusEggs"))
        {
            string[] bonusEggs = data["bonusEggs"].ToString().Split(',');
            for (int i = 0; i < bonusEggs.Length; i++)
            {
                int egg = Convert.ToInt16(bonusEggs[i]);
                BonusEggs.Add(egg);
            }
        }

        foreach (var form in forms.Values)
        {
            form.OnGameData(cmd);
        }

        // The stored level defaults to 0, so the first gameData with level 1 or more reports a
        // level-up; a stored 4 and a new 5 send the label Level005, since {0:000} pads to three
        // digits.
        int lastLevel = PlayerPrefs.GetInt("CurrentLevel", 0);
        if (lastLevel < level)
        {
            AnalyticsManager.instance.SendGoogleEvent("Gameplay", "LevelUp", "Level" + string.Format("{0:000}", level));
            AnalyticsManager.instance.OnLevelUp(level);
        }

        PlayerPrefs.SetInt("CurrentLevel", level);
        PlayerData.level = level;

        PlayContext.instance.ReportScore(level, "LEADERBOARD_ID");
        this.lastGameData = cmd;
    }

    public Command GetLastGameData()
    {
        return this.lastGameData;
    }

    /// <summary>
    /// Turns the server's currency transactions into analytics events. For currency types 1 to 4,
    /// it reads the list stored under the lowercased type name, resolves each transaction's enum
    /// name, and classifies the transaction as withdraw or deposit from its type number. Each
    /// transaction then becomes a Google event plus one withdraw or accrual call.
    /// </summary>
    private void OnCurrencyStatistics(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        for (int i = 1; i <= 4; i++)
        {
            AnalyticsCurrencyType currencyType = (AnalyticsCurrencyType)i;
            // Type.GetType with a bare name finds only a type without a namespace in this assembly
            // or the core library; when none is found, itemName stays empty.
            Type analyticsEnum = Type.GetType("EventGameAnalytics" + currencyType.ToString());
            ArrayList typesList = data.TryGet<ArrayList>(currencyType.ToString().ToLower(), new ArrayList());

            // A missing key yields an empty ArrayList, so that currency type is skipped.
            if (typesList == null || typesList.Count <= 0)
            {
                continue;
            }

            foreach (var type in typesList)
            {
                var itemHashtable = type as Hashtable;
                if (itemHashtable == null)
                {
                }
                else
                {
                    int transactionType = itemHashtable.TryGet("type", 0);
                    // The absolute value is taken because the direction comes from the type range
                    // below, not from the sign; Math.Abs throws OverflowException for
                    // int.MinValue.
                    int currentCurrentCount = Math.Abs(itemHashtable.TryGet("value", 0));
                    string itemName = string.Empty;
                    if (analyticsEnum != null)
                    {
                        itemName = Enum.ToObject(analyticsEnum, transactionType).ToString();
                    }

                    string shortName = string.Empty;
                    string subType = string.Empty;
                    AnalyticsManager.instance.GetCurrencyParmsForTransaction(currencyType, transactionType, out shortName, out subType);
                    // Withdraw covers type numbers from the CAState value up to, but not
                    // including, the DragonKeak value; for example, a type equal to CAState is a
                    // withdraw, and one equal to DragonKeak is a deposit.
                    bool isWithdraw = (transactionType >= (int)EventGameAnalyticsGold.CAState &&
                        transactionType < (int)EventGameAnalyticsSilver.DragonKeak);

                    string typewd = isWithdraw ? "Withdraw" : "Deposit";
                    // Only the two compensation types count as Bonus deposits; every other deposit
                    // is reported as Purchase.
                    CurrencyAccuralType typeWithdraw = transactionType == (int)EventGameAnalyticsGold.CompensationBonus ||
                        transactionType == (int)EventGameAnalyticsGold.CompensationBonus_Friends ? CurrencyAccuralType.Bonus : CurrencyAccuralType.Purchase;

                    ILogger.Instance.Send("[Analytics] ReportWalletOperation :: " + typewd + ", " + itemName + ", " + currentCurrentCount + ", " + currencyType.ToString(), ErrorLevel.debug);

                    // The label is shortName alone when subType is empty, otherwise
                    // shortName_subType; for example, A and B give A_B.
                    AnalyticsManager.instance.SendGoogleEvent("WalletOperation", typewd + currencyType.ToString(), shortName + (string.IsNullOrEmpty(subType) ? string.Empty : "_" + subType), currentCurrentCount);
                    if (isWithdraw)
                    {
                        AnalyticsManager.instance.CurrencyOperationWithdraw(currentCurrentCount, currencyType, transactionType.ToString(), itemName);
                    }
                    else
                    {
                        AnalyticsManager.instance.CurrencyOperationAccural(currentCurrentCount, currencyType, typeWithdraw);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores whether the player has rated the app; while false, ShowLobbyForms raises the like_app
    /// and rate_app banners.
    /// </summary>
    private void OnRateApp(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        this.IsRateApp = data.TryGet("IsPlayerRate", false);
    }

    private void OnFbConnected(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        this.isFbConnectFirstTime = data.TryGet("connected", false);
    }

    /// <summary>
    /// Copies both notification flags from the server into the saved settings, with false for
    /// missing keys, persists them, and then calls IPushManager.Instance.Init().
    /// </summary>
    private void OnNotificationSettings(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        this.config.Settings.GeneralNotification = data.TryGet("GeneralNotification", false);
        this.config.Settings.AttackNotification = data.TryGet("AttackNotification", false);
        this.config.Settings.SaveSettings();

        this.Logger.Send("OnNotificationSettings IPushManager.Init()");

        IPushManager.Instance.Init();
    }

    /// <summary>
    /// Parses achievement data immediately when the player is authenticated; otherwise it starts a
    /// coroutine that waits for authentication and then parses the same captured data.
    /// </summary>
    private void OnAchievementsStatistics(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data != null)
        {
            if (PlayContext.instance.IsPlayerAuthenticated())
            {
                GameCenter.GCAchievmentsManager.ParseAchievementsData(data);
            }
            else
            {
                PlayContext.instance.StartCoroutine(
                Utils.WaitConditionCoroutine(
                    () =>
                    {
                        return PlayContext.instance.IsPlayerAuthenticated();
                    }, () =>
                               {
                                   GameCenter.GCAchievmentsManager.ParseAchievementsData(data);
                               }));
            }
        }
    }

    private void OnEngagedTournament(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        IsEngagedInTournament = data.TryGet("engaged", false);
    }

    /// <summary>
    /// Updates PrincessProgress and, once the lobby is shown, raises the banner for the new stage;
    /// -1 and the missing-key default of 100 change no banner here.
    /// </summary>
    private void OnFreePrincess(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }

        var data = cmd.Body as Hashtable;
        if (data == null)
        {
            return;
        }

        PrincessProgress = data.TryGet("Id", 100);

        if (isLobbyFormShown)
        {
            if (PrincessProgress >= 0 && PrincessProgress <= 4)
            {
                this.SetBannerImagePriority("princess_2", 0);
            }
            else if (PrincessProgress == 5)
            {
                this.SetBannerImagePriority("princess_3", 0);
            }
        }
    }

    /// <summary>
    /// Shows the disconnect form when it is registered and tells the effects manager, if any, that
    /// the connection was lost.
    /// </summary>
    private void OnConnectionLost(Command cmd)
    {
        GuiForm disconnectForm = this.Get(FormType.DisconnectForm);
        if (disconnectForm != null)
        {
            ILogger.Instance.Send("Show Disconnect form");
            disconnectForm.Show();
        }

        if (this.fxManager != null)
        {
            this.fxManager.OnConnectionLost();
        }
    }

    /// <summary>
    /// Reverses OnConnectionLost by hiding the disconnect form and notifying the effects manager.
    /// </summary>
    private void OnConnectionEstablish(Command cmd)
    {
        GuiForm disconnectForm = this.Get(FormType.DisconnectForm);
        if (disconnectForm != null)
        {
            ILogger.Instance.Send("Hide Disconnect form");
            disconnectForm.Hide();
        }

        if (this.fxManager != null)
        {
            this.fxManager.OnConnectionEstablish();
        }
    }

    /// <summary>
    /// Only stores its collaborators; no command handlers are registered and no factory exists
    /// until Start runs.
    /// </summary>
    public FormManager(IResourceManager resourceManager, IPathBuilder pathBuilder, ILogger logger, AppConfig config, FxManager fxManager,
        LocalizationManager localizationManager, LoadingScreenControl loadingScreen, IslandBuildingManager islandBuildingManager, TutorialManager tutorialManager, SoundManager soundManager, InAppPurchaseManager inAppManager, AdsManager adsmanager)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.config = config;
        this.fxManager = fxManager;
        this.localizationManager = localizationManager;
        this.loadingScreen = loadingScreen;
        this.islandBuildingManager = islandBuildingManager;
        this.tutorialManager = tutorialManager;
        this.soundManager = soundManager;
        this.InAppManager = inAppManager;
        this.Adsmanager = adsmanager;
    }

    /// <summary>
    /// Fills the factory with the Lobby form creators in list order. Initialize creates them in
    /// that order and keeps only the first form of each FormType. Being virtual, a derived manager
    /// can supply another set.
    /// </summary>
    protected virtual void CreateFactory()
    {
        factory = new Dictionary<GuiSceneType, List<CreateFormHandler>>();
        factory.Add(GuiSceneType.Lobby, new List<CreateFormHandler>
            {
                () => new RouletteForm(this, this.localizationManager, this.config, this.fxManager),
                () => new InfoPanelForm(this, this.localizationManager, this.fxManager, this.config, this.islandBuildingManager),
                () => new ShopForm(this, this.localizationManager, this.islandBuildingManager, this.config, Logger, this.fxManager),
                () => new SceneSelectorForm(this, this.localizationManager, this.config, this.fxManager),
                () => new SettingsForm(this, this.localizationManager, this.config),
                () => new MessageBox(this, this.localizationManager, this.config, this.fxManager, this.pathBuilder),
                () => new MessageBoxSmall(this, this.localizationManager, this.config, this.fxManager, this.pathBuilder),
                () => new SpinGoldShop(this, this.localizationManager, this.config),
                () => new AttackForm(this, this.localizationManager, this.pathBuilder, this.islandBuildingManager, this.config, this.fxManager),
                () => new NewsForm(this, this.localizationManager, this.config),
                () => new TutorialForm(this, this.localizationManager, this.tutorialManager, this.config, this.fxManager),
                () => new StealForm(this, this.localizationManager, this.pathBuilder, this.islandBuildingManager, this.config, this.fxManager),
                () => new CreatePlayerForm(this, this.localizationManager),
                () => new EmblemSelectForm(this, this.localizationManager),
                () => new NotifyForm(this, this.localizationManager),
                () => new DailyBonusForm(this, this.localizationManager, this.config),
                () => new MapForm(this, localizationManager, Logger),
                () => new RatingForm(this, this.localizationManager, this.config),
                () => new CollectionsForm(this, this.localizationManager, this.pathBuilder),
                () => new AttackPVPForm(this, this.localizationManager, this.pathBuilder, this.islandBuildingManager, this.config, this.fxManager),
                () => new DragonDefenseForm(this, this.localizationManager),
                () => new SkipAnimationForm(this, this.localizationManager, this.fxManager),
                () => new TournamentsForm(this, this.localizationManager),
                () => new DisconnectForm(this, this.localizationManager, this.config, this.fxManager, this.pathBuilder),
                () => new DragonSelectForm(this, this.localizationManager, this.fxManager),
                () => new SpecialEventRatingForm(this, this.localizationManager, this.config),
                () => new IslandRewardForm(this, this.localizationManager, this.config, this.fxManager, pathBuilder),
            });
    }

    /// <summary>
    /// Sets the EventSystem drag threshold from screen density: 326 dpi gives 326 / 3.5, about 93
    /// pixels; when dpi is reported as 0, a 1080-pixel-high screen gives 1080 / 22 = 49.
    /// </summary>
    private void SetupGlobalParams()
    {
        // for desktop mouse require extra pix for swipe effect
        if (Screen.dpi > 0f)
        {
            if (UnityEngine.EventSystems.EventSystem.current != null)
                UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = (int)(Screen.dpi / 3.5f);
        }
        else
        {
            if (UnityEngine.EventSystems.EventSystem.current != null)
                UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = Screen.height / 22;
        }
    }

    /// <summary>
    /// Builds the form factory and registers every command handler; it must run before a GUI scene
    /// finishes loading, or Initialize finds an empty factory and creates no forms.
    /// </summary>
    public override void Start()
    {
        CreateFactory();
        ClientTransportManager.Instance.Transport.AddCallback("login", new CommandHandler(this.OnLogin));
        ClientTransportManager.Instance.Transport.AddCallback("gameData", new CommandHandler(this.OnGameData));
        ClientTransportManager.Instance.Transport.AddCallback("currencyStatistics", new CommandHandler(this.OnCurrencyStatistics));
        ClientTransportManager.Instance.Transport.AddCallback("connectionLost", new CommandHandler(this.OnConnectionLost));
        ClientTransportManager.Instance.Transport.AddCallback("connectionEstablish", new CommandHandler(this.OnConnectionEstablish));
        ClientTransportManager.Instance.Transport.AddCallback("rateapp", new CommandHandler(this.OnRateApp));
        ClientTransportManager.Instance.Transport.AddCallback("fblogin", new CommandHandler(this.OnFbConnected));
        ClientTransportManager.Instance.Transport.AddCallback("syncNotificationSettings", new CommandHandler(this.OnNotificationSettings));
        ClientTransportManager.Instance.Transport.AddCallback("achievementsStatistics", new CommandHandler(this.OnAchievementsStatistics));
        ClientTransportManager.Instance.Transport.AddCallback("joinCommunity", new CommandHandler(this.OnJoinCommunity));
        ClientTransportManager.Instance.Transport.AddCallback("bannerImages", new CommandHandler(this.OnBannerImages));
        ClientTransportManager.Instance.Transport.AddCallback("engagedTournament", new CommandHandler(this.OnEngagedTournament));
        ClientTransportManager.Instance.Transport.AddCallback("adsinfo", new CommandHandler(this.OnAdsInfo));
        ClientTransportManager.Instance.Transport.AddCallback("freePrincess", new CommandHandler(this.OnFreePrincess));
        ClientTransportManager.Instance.Transport.AddCallback("getviewadsreward", new CommandHandler(this.OnViewAdsVideo));
        ClientTransportManager.Instance.Transport.AddCallback("setDragonColor", new CommandHandler(this.OnSetDragonColor));
        ClientTransportManager.Instance.Transport.AddCallback("notificationDialogShowed", new CommandHandler(this.OnNotificationDialogShowed));
    }
    private int shopFilterFromLocation = -1;

    public void SetShopFilterAfterLocation(int filterId)
    {
        this.shopFilterFromLocation = filterId;
    }

    /// <summary>
    /// Egg ids from the latest gameData command, rebuilt by OnGameData each time.
    /// </summary>
    public List<int> BonusEggs = new List<int>();
    /// <summary>
    /// Event-handler shaped entry point that starts loading the auth GUI scene as an Auth-type
    /// scene.
    /// </summary>
    private void StartLoadingGuiAuth(object sender, EventArgs args)
    {
        LoadScene(AuthGuiName, GuiSceneType.Auth);
    }

    public bool IsAuthGuiReady()
    {
        return IsReady(AuthGuiName);
    }

    /// <summary>
    /// Maps four loading keys to fixed English text; any other key gives an empty string.
    /// </summary>
    public static string GetRealMessage(string key)
    {
        switch (key)
        {
            case "load_lobby":
                return "Loading Lobby. Please wait...";
            case "load_location":
                return "Loading Map for the game. Please wait...";
            case "download_base_data":
                return "Downloading main pack of data. Please wait...";
            case "download_patch_data":
                return "Downloading extra pack of data. Please wait...";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Loads the tutorial scene and marks that the tutorial should show, but only when the config
    /// and its settings exist.
    /// </summary>
    public void StartLoadingGuiTutorial()
    {
        if (config != null && config.Settings != null)
        {
            LoadScene(TutorialGuiName, GuiSceneType.Tutorial);
            needShowTutorial = true;
        }
    }

    public void ShowLoginForm()
    {
        loadingScreen.ShowLoginForm();
    }

    public void ShowLoginFormAndCantConnetc()
    {
        loadingScreen.ShowLoginForm();
        loadingScreen.ShowCantConnetcForm();
    }

    public void ShowEmptyLoginForm()
    {
        loadingScreen.ShowEmptyLoginForm();
    }

    /// <summary>
    /// Requests one shared asset bundle: the names alpha, icons and common are turned into paths by
    /// the path builder, and any other name is used as-is. The short name goes into CustomData so
    /// the shared ready and error handlers can tell the bundles apart.
    /// </summary>
    private void LoadPersistentItems(string name)
    {
        string resName = name;
        switch (name)
        {
            case "alpha":
            case "icons":
            case "common":
                {
                    resName = pathBuilder.GetGuiItemsPath(name);
                    break;
                }
        }

        IResource item = resourceManager.GetAssetBundle(resName);
        item.OnReady += this.OnGuiItemsReady;
        item.OnError += this.OnGuiItemsError;
        item.CustomData = name;
        item.Load();
    }

    /// <summary>
    /// Bundle names that LoadAtlasItemsSeparatly loads one after another; each ready handler starts
    /// the next load.
    /// </summary>
    private Queue<string> atlasNames = new Queue<string>();

    /// <summary>
    /// Dequeues one name and starts its bundle load, mapping the three shared names to paths as
    /// LoadPersistentItems does; an empty queue returns without loading.
    /// </summary>
    private void LoadAtlasItemsSeparatly()
    {
        string nameToLoad = string.Empty;

        if (this.atlasNames.Count > 0)
        {
            nameToLoad = this.atlasNames.Dequeue();
        }
        else
        {
            return;
        }

        string resName = nameToLoad;
        switch (nameToLoad)
        {
            case "alpha":
            case "icons":
            case "common":
                {
                    resName = pathBuilder.GetGuiItemsPath(nameToLoad);
                    break;
                }
        }

        IResource item = resourceManager.GetAssetBundle(resName);
        item.OnReady += this.OnAtlasItemsReady;
        item.OnError += this.OnAtlasItemsError;
        item.CustomData = nameToLoad;
        item.Load();
    }

    /// <summary>
    /// Stores every Sprite in the bundle under its own name and ignores other asset types; a
    /// missing bundle adds nothing.
    /// </summary>
    private void InitIconItems(AssetBundleResource r)
    {
        AssetBundle assets = r.Bundle;
        if (assets == null)
        {
            return;
        }

        UnityEngine.Object[] items = assets.LoadAllAssets();
        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Sprite sprite = items[i] as Sprite;
                if (sprite != null)
                {
                    spriteItems.Add(sprite.name, sprite);
                }
            }
        }
    }

    /// <summary>
    /// Stores every Material under its name and gives it the bundle's first Texture2D as its main
    /// texture; LINQ First throws if the bundle contains a material but no texture.
    /// </summary>
    private void InitMaterials(AssetBundleResource r)
    {
        AssetBundle assets = r.Bundle;
        if (assets == null)
        {
            return;
        }
        List<Texture2D> textures = new List<Texture2D>(2);
        UnityEngine.Object[] items = assets.LoadAllAssets();
        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Material material = items[i] as Material;
                if (material != null)
                {
                    spriteMaterials.Add(material.name, material);
                    material.mainTexture = items.OfType<Texture2D>().First();
                }
                else
                {
                    Texture2D texture = items[i] as Texture2D;
                    if (texture != null)
                    {
                        textures.Add(texture);
                    }
                }
            }
        }
    }

    /// <summary>
    /// After one queued atlas loads, this unhooks both handlers and stores the atlas's sprites or
    /// materials by name. It then either loads the next queued atlas or, when the queue is empty,
    /// reports ResourcesLoaded and loads currentSceneName as a Lobby scene.
    /// </summary>
    private void OnAtlasItemsReady(object sender, EventArgs e)
    {
        AssetBundleResource r = sender as AssetBundleResource;
        if (r == null)
        {
            return;
        }

        r.OnReady -= this.OnAtlasItemsReady;
        r.OnError -= this.OnAtlasItemsError;

        switch (r.CustomData.ToString())
        {
            case "icons":
            case "common":
                {
                    this.InitIconItems(r);
                    break;
                }
            case "alpha":
                {
                    this.InitMaterials(r);
                    break;
                }
        }
        if (this.atlasNames.Count > 0)
        {
            this.LoadAtlasItemsSeparatly();
        }
        else
        {
            AnalyticsManager.instance.SendFlowEvent("TechFlow", "ResourcesLoaded");
            AnalyticsManager.instance.SendEventD2D("TechFlow", new Hashtable { { "ResourcesLoaded", string.Empty } });

            this.LoadScene(this.currentSceneName, GuiSceneType.Lobby);
        }
    }

    /// <summary>
    /// Unhooks both handlers and logs the failed name; this path starts no further atlas or scene
    /// load.
    /// </summary>
    private void OnAtlasItemsError(object sender, EventArgs e)
    {
        AssetBundleResource r = sender as AssetBundleResource;
        if (r == null)
        {
            return;
        }

        r.OnReady -= this.OnAtlasItemsReady;
        r.OnError -= this.OnAtlasItemsError;

        if (this.Logger != null)
        {
            this.Logger.Send("Can't load " + r.CustomData);
        }
    }

    /// <summary>
    /// Stores sprites or materials for whichever shared bundle arrived; ResourcesLoaded is reported
    /// when the alpha bundle arrives, whatever the state of the other two.
    /// </summary>
    private void OnGuiItemsReady(object sender, EventArgs e)
    {
        AssetBundleResource r = sender as AssetBundleResource;
        if (r == null)
        {
            return;
        }

        r.OnReady -= this.OnGuiItemsReady;
        r.OnError -= this.OnGuiItemsError;
        
        switch (r.CustomData.ToString())
        {
            case "icons":
            case "common":
                {
                    InitIconItems(r);
                    break;
                }
            case "alpha":
                {
                    InitMaterials(r);

                    AnalyticsManager.instance.SendFlowEvent("TechFlow", "ResourcesLoaded");
                    AnalyticsManager.instance.SendEventD2D("TechFlow", new Hashtable { { "ResourcesLoaded", string.Empty } });
                    break;
                }
        }
    }

    /// <summary>
    /// Logs the failure and requests the same bundle again by its short name, so a bundle that
    /// keeps failing is retried each time.
    /// </summary>
    private void OnGuiItemsError(object sender, EventArgs e)
    {
        AssetBundleResource r = sender as AssetBundleResource;
        if (r == null)
        {
            return;
        }

        r.OnReady -= this.OnGuiItemsReady;
        r.OnError -= this.OnGuiItemsError;

        if (this.Logger != null)
        {
            this.Logger.Send("Can't load " + r.CustomData);
        }

        LoadPersistentItems(r.CustomData.ToString());
    }

    /// <summary>
    /// Requests all three shared bundles at once, but only while no sprite has been stored yet.
    /// </summary>
    public void LoadPersistentItems()
    {
        if (spriteItems.Count == 0)
        {
            LoadPersistentItems("alpha");
            LoadPersistentItems("common");
            LoadPersistentItems("icons");
        }
    }

    /// <summary>
    /// True once any sprite from icons or common is stored; alpha materials are not checked.
    /// </summary>
    public bool AreLobbyItemsReady()
    {
        if (spriteItems.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Packs an island's building sprites, keyed by sprite name, with its material. An island that
    /// is already registered keeps its earlier set and the new one is discarded. A callback waiting
    /// for this island then runs once and is removed.
    /// </summary>
    public void SetUiIslandElements(int islandId, List<Sprite> buildingObjects, Material buildingObjectsMaterrial)
    {
        IslandSprites islandSprites = new IslandSprites();
        islandSprites.IslandId = islandId;
        islandSprites.buildingMaterial = buildingObjectsMaterrial;
        for (int i = 0; i < buildingObjects.Count; i++)
        {
            islandSprites.Buildings.Add(buildingObjects[i].name, buildingObjects[i]);
        }

        if (!shopItems.ContainsKey(islandId))
        {
            shopItems.Add(islandId, islandSprites);
        }

        if (waitIslandSpritesHandlers.ContainsKey(islandId))
        {
            waitIslandSpritesHandlers[islandId].Invoke(islandId);
            waitIslandSpritesHandlers.Remove(islandId);
        }

    }

    /// <summary>
    /// Runs the callback at once if the island's sprites are already registered; otherwise it parks
    /// it until SetUiIslandElements registers that island.
    /// </summary>
    public void WaitIslandBuildingSprites(int islandId, IslandSpritesHandler callback)
    {
        if (shopItems.ContainsKey(islandId))
        {
            callback.Invoke(islandId);
        }
        else
        {
            waitIslandSpritesHandlers[islandId] = callback;
        }
    }

    /// <summary>
    /// Drops the material and sprite references before removing the island entry; unknown ids are
    /// ignored.
    /// </summary>
    private void ClearIslandBuildingSprite(int islandId)
    {
        if (shopItems.ContainsKey(islandId))
        {
            shopItems[islandId].buildingMaterial = null;
            shopItems[islandId].Buildings.Clear();
            shopItems.Remove(islandId);
        }
    }

    /// <summary>
    /// Looks the sprite up under the key the path builder forms from island, building type and
    /// level; a missing island or key logs the ids and returns null.
    /// </summary>
    public Sprite GetIslandBuildingSprite(int islandId, BuildingType buildingType, int buildingLevel)
    {
        string uniq = pathBuilder.GetBuildingUniq(islandId, buildingType, buildingLevel);
        if (shopItems.ContainsKey(islandId))
        {
            if (shopItems[islandId].Buildings != null && shopItems[islandId].Buildings.ContainsKey(uniq))
            {
                return shopItems[islandId].Buildings[uniq];
            }
            else
            {
                ILogger.Instance.Send("fTest ERROR! no sprite for island. ID == " + islandId + "  curIsland == " + IslandCollection.Instance.GetCurrentIslandIndex());
                return null;
            }
        }
        else
        {
            ILogger.Instance.Send("fTest ERROR! no sprite for island. ID == " + islandId + "  curIsland == " + IslandCollection.Instance.GetCurrentIslandIndex());
            return null;
        }
    }

    /// <summary>
    /// Uses the indexer directly, so the island must already be registered, for example inside a
    /// WaitIslandBuildingSprites callback; otherwise KeyNotFoundException is thrown.
    /// </summary>
    public Material GetIslandBuildingMaterial(int islandId)
    {
        return shopItems[islandId].buildingMaterial;
    }

    /// <summary>
    /// Shop icons are stored as Item_ plus the id, so id 12 looks up Item_12; a missing sprite
    /// gives null.
    /// </summary>
    public Sprite GetShopItemIcon(int iconId)
    {
        string name = "Item_" + iconId;

        if (spriteItems.ContainsKey(name))
        {
            return spriteItems[name];
        }

        return null;
    }

    public Sprite GetItemSprite(string spriteName)
    {
        Sprite res = null;
        spriteItems.TryGetValue(spriteName, out res);
        return res;
    }

    /// <summary>
    /// Several news types share icon 8, a few have their own number, and any other type uses its
    /// own enum value; for example, PvPAttacked looks up news_icon_12.
    /// </summary>
    public Sprite GetNewsIconSprite(NewsMessageType type)
    {
        int iconId = (int)type;
        switch (type)
        {
            case NewsMessageType.YourDragonWonAndGetAttack:
            case NewsMessageType.YourDragonWonAndGetDefence:
            case NewsMessageType.YourDragonLose:
            case NewsMessageType.YourDragonWon:
            case NewsMessageType.InviteToPveBattle:
            case NewsMessageType.AngryDragonDidNothing:
                iconId = 8;
                break;
            case NewsMessageType.AngryDragonDestroyedBuilding:
                iconId = 9;
                break;
            case NewsMessageType.AngryDragonDamagedBuilding:
                iconId = 10;
                break;
            case NewsMessageType.PvPAttacked:
                iconId = 12;
                break;
            case NewsMessageType.HalloweenEvent:
                iconId = 13;
                break;
            default:
                break;
        }
        string name = "news_icon_" + iconId;
        if (spriteItems.ContainsKey(name))
        {
            return spriteItems[name];
        }

        return null;
    }

    public Sprite GetAvatarSprite(int id)
    {
        string name = "avatar_" + id;
        if (spriteItems.ContainsKey(name))
        {
            return spriteItems[name];
        }

        return null;
    }

    public Sprite GetDragonColorSprite()
    {
        string name = "drag_color_icon";
        if (spriteItems.ContainsKey(name))
        {
            return spriteItems[name];
        }

        return null;
    }

    public Sprite GetSettingsIconSprite(SettingsMenuEnum type)
    {
        string name = "settings_icon_" + (int)type;
        if (spriteItems.ContainsKey(name))
        {
            return spriteItems[name];
        }

        return null;
    }

    /// <summary>
    /// Chooses the image's material from its sprite's texture name: no sprite or no matching
    /// material clears the material, and a match is assigned only when it differs from the current
    /// one.
    /// </summary>
    public void CorrectAlphaMaterial(Image image)
    {
        if (image == null)
        {
            return;
        }

        if (image.sprite == null)
        {
            image.material = null;
            return;
        }

        Material mat;
        if (spriteMaterials.TryGetValue(image.sprite.texture.name, out mat))
        {
            if (mat != null && image.material != mat)
            {
                image.material = mat;
            }
        }
        else
        {
            image.material = null;
        }
    }

    /// <summary>
    /// Unlike the Image overload, this one keeps the current material when nothing matches, and it
    /// expects a renderer with a sprite.
    /// </summary>
    public void CorrectAlphaMaterial(SpriteRenderer spriteRenderer)
    {
        Material mat;
        if (spriteMaterials.TryGetValue(spriteRenderer.sprite.texture.name, out mat))
        {
            if (mat != null && spriteRenderer.sharedMaterial != mat)
            {
                spriteRenderer.sharedMaterial = mat;
            }
        }
    }

    public Material GetItemMaterial(string materialName)
    {
        Material material = null;
        spriteMaterials.TryGetValue(materialName, out material);
        return material;
    }

    /// <summary>
    /// Levels are capped at 4, with level 10 mapped to 5, and the SuperGood and MainEnemy elements
    /// always use level 1; level 7 gives 4 and level 10 gives 5. A missing sprite falls back to the
    /// one named ability.
    /// </summary>
    public Sprite GetDragonPVPSprite(Dragon.Element element, int level)
    {
        int currentLvl = Mathf.Min(level, 4);
        if (level == 10)
        {
            currentLvl = 5;
        }
        if (element == Dragon.Element.SuperGood || element == Dragon.Element.MainEnemy)
        {
            currentLvl = 1;
        }
        Sprite back = GetItemSprite(string.Format(DRAGON_PVP_ICON_MASK, element.ToString(), currentLvl.ToString()));

        if (back == null)
        {
            back = GetItemSprite("ability");
        }
        return back;
    }

    /// <summary>
    /// Same rules as GetDragonPVPSprite except the cap is 5, so levels 5 to 10 all give 5.
    /// </summary>
    public Sprite GetDragonIconSprite(Dragon.Element element, int level)
    {
        int currentLvl = Mathf.Min(level, 5);
        if (level == 10)
        {
            currentLvl = 5;
        }
        if (element == Dragon.Element.SuperGood || element == Dragon.Element.MainEnemy)
        {
            currentLvl = 1;
        }
        Sprite back = GetItemSprite(string.Format(DRAGON_EMPTY_ICON_MASK, element.ToString(), currentLvl.ToString()));

        if (back == null)
        {
            back = GetItemSprite("ability");
        }
        return back;
    }

    /// <summary>
    /// Enemy dragons are capped at level 5 and the player's at 4, before the level 10 and
    /// special-element rules apply; for example, level 5 gives 5 for an enemy and 4 for the player.
    /// </summary>
    public Sprite GetDragonSprite(Dragon.Element element, int level, bool isEnemy)
    {
        int currentLvl = 1;
        if (isEnemy)
        {
            currentLvl = Mathf.Min(level, 5);
        }
        else
        {
            currentLvl = Mathf.Min(level, 4);
        }
        if (level == 10)
        {
            currentLvl = 5;
        }
        if (element == Dragon.Element.SuperGood || element == Dragon.Element.MainEnemy)
        {
            currentLvl = 1;
        }
        Sprite back = GetItemSprite(string.Format(DRAGON_ICON_MASK, element.ToString(), currentLvl.ToString()));

        if (back == null)
        {
            back = GetItemSprite("ability");
        }
        return back;
    }

    /// <summary>
    /// Uses viewId directly as the number in the sprite name, with no clamping.
    /// </summary>
    public Sprite GetEvilDragonSprite(Dragon.Element element, int viewId)
    {
        Sprite back = GetItemSprite(string.Format(DRAGON_ICON_MASK, element.ToString(), viewId.ToString()));

        if (back == null)
        {
            back = GetItemSprite("ability");
        }

        return back;
    }

    public Sprite GetElementSprite(Dragon.Element element)
    {
        Sprite back = GetItemSprite(string.Format(ELEMENT_ICON_MASK, element.ToString()));
        if (back == null)
        {
            back = GetItemSprite(/*Gui*/string.Empty);
        }
        return back;
    }

    public Sprite GetAbilitySprite(Dragon.Ability ability)
    {
        Sprite back = GetItemSprite(string.Format(ABILITY_ICON_MASK, ability.ToString()));
        if (back == null)
        {
            back = GetItemSprite("ability");
        }
        return back;
    }

    public Sprite GetDefaultAvatar()
    {
        return GetItemSprite("avatar_empty");
    }

    /// <summary>
    /// Records the name for the atlas path, makes sure the shared bundles are requested, and starts
    /// the scene bundle only when CanLoad allows it; a scene that is Loading or Ready is left as it
    /// is. The entry is marked Loading before the request so a second call cannot start it twice.
    /// </summary>
    public void LoadScene(string sceneName, GuiSceneType type)
    {
        this.currentSceneName = sceneName;
        LoadPersistentItems();

        if (CanLoad(sceneName))
        {
            var path = pathBuilder.GetGuiPath(sceneName);

            SetState(sceneName, type, SceneState.Loading);
            var resource = resourceManager.GetSceneAssetBundle(path, sceneName);
            resource.OnReady += this.OnGuiSceneReady;
            resource.OnError += this.OnGuiSceneError;
            resource.Load();
        }
    }

    /// <summary>
    /// Checks the scene named guiscene.
    /// </summary>
    public bool IsReady()
    {
        return IsReady("guiscene");
    }

    /// <summary>
    /// True only when the named scene is Ready and Initialize has run; isInit is shared by all
    /// scenes, so it only shows that some scene finished initialising.
    /// </summary>
    public bool IsReady(string sceneName)
    {
        SceneDesc desc = null;
        if (scenes.TryGetValue(sceneName, out desc) && desc.State == SceneState.Ready)
        {
            return isInit;
        }

        return false;
    }

    /// <summary>
    /// True when any scene of the given type is Ready, under the same isInit condition.
    /// </summary>
    public bool IsReady(GuiSceneType type)
    {
        foreach (var desc in scenes.Values)
        {
            if (desc.Type == type && desc.State == SceneState.Ready)
            {
                return isInit;
            }
        }

        return false;
    }

    private bool CanLoad(string sceneName)
    {
        SceneDesc desc = null;
        if (scenes.TryGetValue(sceneName, out desc))
        {
            if (desc.State == SceneState.WaitLoading || desc.State == SceneState.Failed)
            {
                return true;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates the entry with its type on first use; for an existing entry only the state changes
    /// and the original type stays.
    /// </summary>
    private void SetState(string sceneName, GuiSceneType sceneType, SceneState sceneState)
    {
        SceneDesc desc = null;
        if (!scenes.TryGetValue(sceneName, out desc))
        {
            scenes.Add(sceneName, new SceneDesc { State = sceneState, Type = sceneType });
        }
        else
        {
            desc.State = sceneState;
        }
    }

    /// <summary>
    /// Changes the state only when the scene already has an entry; unknown names are ignored.
    /// </summary>
    private void SetState(string sceneName, SceneState sceneState)
    {
        SceneDesc desc = null;
        if (scenes.TryGetValue(sceneName, out desc))
        {
            desc.State = sceneState;
        }
    }

    /// <summary>
    /// Unhooks itself, then waits until the effects manager is ready. If no object named after the
    /// scene exists yet, it re-subscribes and asks the resource to instantiate its prefab, so a
    /// later ready or error event comes back here and can find the root. A scene unloaded meanwhile
    /// has no entry and is skipped.
    /// </summary>
    private void OnGuiSceneReady(object sender, EventArgs e)
    {
        SceneAssetBundleResource resource = sender as SceneAssetBundleResource;
        resource.OnReady -= this.OnGuiSceneReady;
        resource.OnError -= this.OnGuiSceneError;

        StartGameManager.Instance.WaitCondition(() => { return fxManager.isReady; },
            () =>
            {
                SceneDesc desc = null;
                if (scenes.TryGetValue(resource.Name, out desc))
                {
                    GameObject root = GameObject.Find(resource.Name);
                    if (root == null)
                    {
                        resource.OnReady += this.OnGuiSceneReady;
                        resource.OnError += this.OnGuiSceneError;
                        resource.InstantiatePrefab();
                    }
                    else
                    {
                        Initialize(resource, root, desc);
                        this.SetState(resource.Name, SceneState.Ready);
                    }
                }
            }
        );
    }

    /// <summary>
    /// Sets up a loaded scene in a fixed order: attach it to the canvas, store the root, resolve
    /// sprites and fonts, hook the music and sound sources, collect frame templates, and create
    /// this scene type's forms. It then sets isInit and plays the main theme, which needs the music
    /// source hooked just before.
    /// </summary>
    private void Initialize(SceneAssetBundleResource resource, GameObject root, SceneDesc scene)
    {
        if (this.Logger != null)
        {
            this.Logger.Send(resource.Name + " loaded successfully");
        }

        UpdateSceneRoot(root);

        scene.Root = root;

        LinkSprites(root);

        LinkFonts(root);

        // The music and sound controllers are added when absent, so a scene always supplies its
        // MusicRoot or SoundRoot to the sound manager when those objects exist.
        Transform musicT = root.transform.FindTransformByName("MusicRoot");
        if (musicT != null)
        {
            LobbyMusicSourceController obj = musicT.gameObject.GetComponent<LobbyMusicSourceController>();
            if (obj == null)
            {
                obj = musicT.gameObject.AddComponent<LobbyMusicSourceController>();
            }
            obj.Init(config);
            soundManager.SetMusicSource(obj);
        }

        Transform soundT = root.transform.FindTransformByName("SoundRoot");
        if (soundT != null)
        {
            SoundSourceController obj = soundT.gameObject.GetComponent<SoundSourceController>();
            if (obj == null)
            {
                obj = soundT.gameObject.AddComponent<SoundSourceController>();
            }

            obj.InitConfig(config);

            soundManager.SetSoundSource(obj);
        }

        // Each child of FrameRoot is deactivated and kept as a template under its name; an empty
        // FrameRoot removes this scene type's frames.
        Transform frameList = root.transform.FindTransformByName("FrameRoot");
        if (frameList != null)
        {
            Dictionary<string, GameObject> dictionary = new Dictionary<string, GameObject>();

            Transform original = frameList.transform;
            for (int i = 0; i < original.childCount; ++i)
            {
                Transform child = original.GetChild(i);
                if (child != null)
                {
                    GameObject frameObj = child.gameObject;
                    if (frameObj != null)
                    {
                        frameObj.SetActive(false);
                        dictionary.Add(frameObj.name, frameObj);
                    }
                }
            }

            if (dictionary.Count > 0)
            {
                frames[scene.Type] = dictionary;
            }
            else
            {
                frames.Remove(scene.Type);
            }
        }

        List<CreateFormHandler> sceneForms = null;
        if (factory.TryGetValue(scene.Type, out sceneForms))
        {
            for (int i = 0; i < sceneForms.Count; ++i)
            {
                CreateFormHandler createForm = sceneForms[i];
                if (createForm == null)
                {
                    continue;
                }

                // A creator may return null, and a form whose type is already registered is
                // dropped even though it was constructed; a form whose prefab object is missing is
                // still registered but never gets Init.
                GuiForm form = createForm();
                if (form == null)
                {
                    continue;
                }

                if (forms.ContainsKey(form.Type))
                {
                    continue;
                }
                forms.Add(form.Type, form);

                Transform formTransform = root.transform.FindTransformByName(form.PrefabName);
                if (formTransform != null)
                {
                    form.Init(formTransform.gameObject);
                }
            }
        }

        isInit = true;
        PlayMainTheme();
    }

    private bool isInit
    {
        get;
        set;
    }

    /// <summary>
    /// Marking the scene Failed lets a later LoadScene call retry it, since CanLoad accepts Failed.
    /// </summary>
    private void OnGuiSceneError(object sender, EventArgs e)
    {
        SceneAssetBundleResource resource = sender as SceneAssetBundleResource;
        if (resource == null)
        {
            return;
        }

        resource.OnReady -= this.OnGuiSceneReady;
        resource.OnError -= this.OnGuiSceneError;

        if (this.Logger != null)
        {
            this.Logger.Send("Failed to load " + resource.Name);
        }

        this.SetState(resource.Name, SceneState.Failed);
    }

    /// <summary>
    /// Disposes every form whose Scene equals this scene's type and destroys the root. Forms are
    /// collected first and removed afterwards, because removing from a Dictionary while enumerating
    /// it throws. The scene entry is removed even when the name was unknown.
    /// </summary>
    public void Unload(string sceneName)
    {
        SceneDesc desc = null;
        if (scenes.TryGetValue(sceneName, out desc))
        {
            List<FormType> formsForRemove = new List<FormType>();
            var itr = forms.GetEnumerator();
            while (itr.MoveNext())
            {
                var pair = itr.Current;
                var guiForm = pair.Value;
                if (guiForm.Scene != desc.Type)
                {
                    continue;
                }

                guiForm.Dispose();
                formsForRemove.Add(guiForm.Type);
            }

            for (int i = 0; i < formsForRemove.Count; ++i)
            {
                forms.Remove(formsForRemove[i]);
            }

            if (desc.Root != null)
            {
                UnityEngine.GameObject.Destroy(desc.Root);
                desc.Root = null;
            }
        }

        scenes.Remove(sceneName);
    }

    /// <summary>
    /// Disposes every form, destroys every scene root, unloads the listed resources and clears the
    /// scene records; frames, sprites and materials stay loaded.
    /// </summary>
    public void UnloadAll()
    {

        var itr = forms.GetEnumerator();
        while (itr.MoveNext())
        {
            var guiForm = itr.Current;
            guiForm.Value.Dispose();
        }

        forms.Clear();

        var sceneItr = scenes.GetEnumerator();
        while (sceneItr.MoveNext())
        {
            var pair = sceneItr.Current;
            var scene = pair.Value;
            if (scene.Root != null)
            {
                UnityEngine.GameObject.Destroy(scene.Root);
                scene.Root = null;
            }
        }

        if (this.resourceManager != null)
        {
            for (int i = 0; i < resources.Count; ++i)
            {
                resourceManager.Unload(resources[i]);
            }
        }
        resources.Clear();

        scenes.Clear();
    }

    /// <summary>
    /// Returns null for a type that no loaded scene created.
    /// </summary>
    public GuiForm Get(FormType type)
    {
        GuiForm form = null;
        if (forms.TryGetValue(type, out form))
        {
            return form;
        }

        return null;
    }

    /// <summary>
    /// Returns a new copy of a frame template at the origin, or null when the type or name is
    /// unknown; the template is inactive, so the copy starts inactive too.
    /// </summary>
    public GameObject GetFrame(GuiSceneType type, string name)
    {
        Dictionary<string, GameObject> frameByType = null;
        if (frames.TryGetValue(type, out frameByType))
        {
            GameObject frame = null;
            if (frameByType.TryGetValue(name, out frame))
            {
                if (frame != null)
                {
                    GameObject go = UnityEngine.Object.Instantiate(frame, Vector3.zero, Quaternion.identity) as GameObject;
                    if (go != null)
                    {
                        return go;
                    }
                }
                else if (this.Logger != null)
                {
                    this.Logger.Send("FormManager.GetFrame ~ Try to pass null into Instantiate()", ErrorLevel.error);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the object named Camera on first use and caches its Camera component.
    /// </summary>
    public static Camera GetMainCamera()
    {
        if (Camera == null)
        {
            Camera = GameObject.Find("Camera").GetComponent<Camera>();
        }

        return Camera;
    }

    private static GameObject GetCanvas()
    {
        if (Canvas == null)
        {
            Canvas = GameObject.Find("Canvas");
        }

        return Canvas;
    }

    public static EventSystem GetEventSystem()
    {
        if (EventSystem == null)
        {
            EventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        }

        return EventSystem;
    }

    protected virtual void UpdateSceneRoot(GameObject root)
    {
        GameObject canvas = GetCanvas();
        root.transform.SetParent(canvas.transform, false);
        root.transform.localScale = Vector3.one;
        root.transform.localPosition = Vector3.zero;

        // this required to normalize canvas and everything will be proportional to aspect ratio
        if (root.transform is RectTransform)
        {
            (root.transform as RectTransform).anchoredPosition = Vector2.zero;
            (root.transform as RectTransform).sizeDelta = Vector2.zero;
        }
    }

    /// <summary>
    /// Creates the loader on first call. Once the lobby is shown, it picks the banner with the
    /// highest Priority above -1; on a tie, the first one met in enumeration wins. It starts that
    /// banner only when no URL image is loading, then sets its Priority to -1 so it is not picked
    /// again until raised.
    /// </summary>
    private void ImageLoaderUpdate()
    {
        if (ImageLoader == null)
        {
            ImageLoader = GameObject.Find("LoadingRoot").AddComponent<UrlImageLoader>();
            ImageLoader.ImmediateInstantiate = false;
        }

        if (ImageLoader != null && isLobbyFormShown)
        {
            string imageUrl = string.Empty;
            int priority = -1;
            foreach (var name in BannerImages.Keys)
            {
                int urlPriority = BannerImages[name].Priority;
                if (urlPriority > priority)
                {
                    priority = urlPriority;
                    imageUrl = name;
                }
            }

            if (UrlImageLoader.ActiveBehavioursLoading == 0 && !string.IsNullOrEmpty(imageUrl))
            {
                ImageLoader.Url = GetBannerImagePath(imageUrl);
                BannerImages[imageUrl].Priority = -1;
            }
        }
    }

    /// <summary>
    /// Unknown banner names are ignored.
    /// </summary>
    public void SetBannerImagePriority(string name, int priority)
    {
        if (BannerImages.ContainsKey(name))
        {
            BannerImages[name].Priority = priority;
        }
    }

    /// <summary>
    /// Asks the banner for its name in the configured language, passing the network type when
    /// logged in and -1 when not; unknown banners give an empty string.
    /// </summary>
    public string GetBannerImageName(string name)
    {
        if (BannerImages.ContainsKey(name))
        {
            return BannerImages[name].GetName(config.Settings.Language, SocialNetworkManager.Instance.IsLoginned ? (int)config.NetworkType : -1);
        }
        else
        {
            return string.Empty;
        }
    }

    public string GetBannerImagePath(string name)
    {
        return pathBuilder.GetBannerImagePath(GetBannerImageName(name));
    }

    #region Screen resolution
    /// <summary>
    /// Saves the current window size before switching to the desktop resolution, so FullScreenOff
    /// can return to it.
    /// </summary>
    private void FullScreenOn()
    {
        prev.width = Screen.width;
        prev.height = Screen.height;

        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        isFullScreen = true;
    }

    /// <summary>
    /// Restores the saved window size; when none was saved it uses the current size, and when that
    /// is zero too, a fixed fallback size.
    /// </summary>
    private void FullScreenOff()
    {
        if (prev.width == 0 || prev.height == 0)
        {
            prev.width = Screen.width;
            prev.height = Screen.height;

            if (prev.width == 0 || prev.height == 0)
            {
                prev.width  = 1024;
                prev.height = 768;
            }
        }
        Screen.SetResolution(prev.width, prev.height, /*fullscreen =*/ false);
        isFullScreen = false;
    }
    #endregion

    /// <summary>
    /// Applies the requested mode, then drops a pending forced fullscreen when the screen size no
    /// longer equals the desktop resolution.
    /// </summary>
    public void SwitchFullscreen(bool full)
    {
        if (full)
        {
            FullScreenOn();
        }
        else
        {
            FullScreenOff();
        }

        if (Screen.currentResolution.width != Screen.width || Screen.currentResolution.height != Screen.height)
        {
            this.forceFullScreen = false;
        }
    }

    /// <summary>
    /// Toggles the screen: out of fullscreen when Screen.fullScreen is set, into it otherwise. It
    /// then raises OnFullScreen with the new state.
    /// </summary>
    public void SwitchFullscreen()
    {
        needAnimateFullScreen = false;

        if (Screen.fullScreen)
        {
            FullScreenOff();
        }
        else
        {
            if (isFullScreen && Screen.fullScreen)
            {
                FullScreenOff();
            }
            else
            {
                FullScreenOn();
            }
        }

        if (OnFullScreen != null)
        {
            OnFullScreen(this.isFullScreen);
        }
    }

    public void WebplayerSwitchToWindowed()
    {
    }

    /// <summary>
    /// Switches the system language and sets isLocalizatorReiniting, which holds back the
    /// loading-image hide step in Update.
    /// </summary>
    public void UpdateLocalization(int code)
    {
        if (this.localizationManager != null)
        {
            this.localizationManager.InitSystemLanguage(code);
            this.isLocalizatorReiniting = true;
        }
    }

    /// <summary>
    /// Per-frame driver: after the base update, it runs the one-time loading hide, the progress
    /// step and the two roulette prompts, then the state machines in a fixed order: form
    /// transitions, swipes, news trigger, scene forms, island move, ads reset, banner and roulette
    /// graphics.
    /// </summary>
    public override void Update()
    {
        base.Update();
        // Runs once: it needs the lobby shown and localization not re-initialising, and clearing
        // isLoading stops it from running again.
        if (isLobbyFormShown && !isLocalizatorReiniting && isLoading)
        {
            SetLoadingImageVisible(false);
            ShowMessage(/*Gui*/string.Empty);
            isLoading = false;
        }

        if (!isLoadingComplete)
        {
            LoadingImageUpdate();
        }

        // Each prompt waits until the camera is at the roulette, scene forms are visible, the
        // roulette form is idle and no main enemy box has been set up; its flag is cleared as the
        // box opens.
        if (ShowLikeAppOnRoulette && !MainEnemyDragonMBInited && currentPosition == CameraPositions.Roulette && !IsSceneFormsHided && !IsInAnimation(FormType.RouletteForm))
        {
            ShowLikeAppOnRoulette = false;
            this.OpenMessageBox(MessageBoxType.LikeApp);
        }

        if (ShowEngageTournamentOnRoulette && !MainEnemyDragonMBInited && currentPosition == CameraPositions.Roulette && !IsSceneFormsHided && !IsInAnimation(FormType.RouletteForm))
        {
            ShowEngageTournamentOnRoulette = false;
            this.OpenMessageBox(MessageBoxType.TournamentsInfo);
        }

        FormUpdate();
        SwipeUpdate();
        NewsFormUpdate();
        SceneFormsUpdate();
        moveToIslandUpdate();
        AdsUpdate();
        ImageLoaderUpdate();
        RouletteGraphicUpdate();
    }

    /// <summary>
    /// Once AdsResetVideo has passed, it is reset to MinValue and one gameData request is sent, so
    /// each reset time causes one request.
    /// </summary>
    private void AdsUpdate()
    {
        if (AdsResetVideo < DateTime.Now && AdsResetVideo != DateTime.MinValue)
        {
            AdsResetVideo = DateTime.MinValue;
            ClientTransportManager.SendCommand("gameData");
        }
    }

    /// <summary>
    /// The play and stop helpers check the sound source for null; the volume and ambient helpers
    /// below do not, so they need a scene that provided SoundRoot.
    /// </summary>
    public void PlaySound(string name)
    {
        if (soundManager.SoundSourceController != null)
        {
            soundManager.SoundSourceController.PlaySound(name);
        }
    }
    
    public void StopSound(string sound)
    {
        if (soundManager.SoundSourceController != null)
        {
            soundManager.SoundSourceController.StopSound(sound);
        }
    }

    /// <summary>
    /// Assumes the sound source is set, which happens when an initialised scene has a SoundRoot.
    /// </summary>
    public void SetSoundVolume(float volume)
    {
        soundManager.SoundSourceController.SetVolume(volume);
    }
    
    public void PlayMainTheme()
    {
        if (soundManager.MusicSourceController != null)
        {
            soundManager.MusicSourceController.PlayMainTheme();
        }
    }
    
    public void StopMainTheme()
    {
        if (soundManager.MusicSourceController != null)
        {
            soundManager.MusicSourceController.StopMainTheme();
        }
    }

    /// <summary>
    /// Assumes the music source is set, which happens when an initialised scene has a MusicRoot.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        soundManager.MusicSourceController.SetVolume(volume);
    }

    public void PlayAmbientSound(string islandId, bool play)
    {
        soundManager.SoundSourceController.PlayAmbient(islandId, play);
    }

    public void StopAmbientSound()
    {
        soundManager.SoundSourceController.StopAmbient();
    }

    /// <summary>
    /// Computes loading progress from the downloaded byte count and adds one fake point each time
    /// it has stalled for percentIncrementTime seconds. With 4500 bytes, 4500 * 100 / 9000 = 50. If
    /// it then stays at 50, after 3 seconds it becomes 51, after 6 seconds 52. A real value above
    /// the last result resets the fake part to 0, and reaching 100 ends the updates.
    /// </summary>
    private void LoadingImageUpdate()
    {
        int totalBundleSize = 9000;

        int percent = AssetBundleResource.TotalBytesDownloaded * 100 / totalBundleSize;
        if (Time.time - lastTimeUpdate > percentIncrementTime)
        {
            lastTimeUpdate = Time.time;
            // The fake point is added only when the last result has not changed, that is, when
            // real plus fake equals oldPercent.
            if (percent + percentFake == oldPercent)
            {
                percentFake++;
            }
        }

        if (percent > oldPercent || oldPercent == 100)
        {
            percentFake = 0;
        }

        percent += percentFake;

        if (percent >= 100)
        {
            percent = 100;
            isLoadingComplete = true;
            percentFake = 0;
        }

        oldPercent = percent;
    }

    internal void ShowCantConnectToFacebook()
    {
        loadingScreen.ShowCantConnectToFacebook();
    }

    public void ShowMessage(string message)
    {
    }

    public void ShowIndicator(bool isShow)
    {
        ShowIndicator(isShow, IndicatorAlign.None);
    }

    public void ShowIndicator(bool isShow, IndicatorAlign align)
    {
    }

    /// <summary>
    /// Logs and stores the flag that IsLoadingImageVisible reports.
    /// </summary>
    public void SetLoadingImageVisible(bool visible)
    {

        ILogger.Instance.Send("SetLoadingImageVisible = " + visible);
        loadingImageVisible = visible;
        
    }

    public void SetLoadingImageAlpha(float alpha)
    {
        ILogger.Instance.Send("SetLoadingImageAlpha = " + alpha);
    }

    public void SetLoadingIndicatorAlpha(float alpha)
    {
    }

    private float swipeTime;

    private Vector3 touchPosition;

    /// <summary>
    /// Built once from the screen size when the manager is created; SwipeUpdate records a press as
    /// a swipe start only inside it.
    /// </summary>
    private Rect ScreenRect = new Rect(Vector2.zero, new Vector2(Screen.width, Screen.height));

    /// <summary>
    /// Detects a quick swipe from the left mouse button or a touch. Vertical swipes on the island
    /// change islands: the distance must exceed 20% of screen height, for example 216 pixels on a
    /// 1080-pixel screen. Horizontal swipes move the camera: the distance must exceed 33% of width,
    /// about 634 pixels on 1920. Returns true when a swipe caused a move.
    /// </summary>
    private bool SwipeUpdate()
    {
        // No swipe is handled while scene forms are hidden, a transition or island load runs, an
        // island is ready, a reward spin or trick ability is active, or any listed form is
        // animating.
        if (IsSceneFormsHided || this.isInTransition || isIslandReady || this.IsRouletFormInAnimation() ||
            IsInAnimation(FormType.MessageBoxSmall) ||
            IsInAnimation(FormType.MessageBox) ||
            IsInAnimation(FormType.SettingsForm) ||
            isSwipeLoadActive || IsTrickAbilityActive() || this.IslandRewardSpinActive)
        {
            return false;
        }

        if (CameraBehaviour.Instance != null && CameraBehaviour.Instance.IsInAnimation)
        {
            return false;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (ScreenRect.Contains(Input.mousePosition))
            {
                touchPosition = Input.mousePosition;
                swipeTime = Time.time;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            float swipeDuration = Time.time - swipeTime;

            // Screen y grows upwards in Unity, so an upward swipe calls moveToNextIsland(false)
            // and goes back one island, and a downward swipe goes forward; an unfinished building
            // is completed first.
            if (currentPosition == CameraPositions.Island && !startMoveToIsland)
            {
                if (Input.mousePosition.y - touchPosition.y > Screen.height * 0.2f)
                {
                    if (swipeDuration < SWIPE_TIME)
                    {
                        if (islandBuildingManager.IsInProgress)
                        {
                            islandBuildingManager.CompleteBuildInstant();
                        }
                        moveToNextIsland(false);
                        return true;
                    }
                }
                else if (Input.mousePosition.y - touchPosition.y < -Screen.height * 0.2f)
                {
                    if (swipeDuration < SWIPE_TIME)
                    {
                        if (islandBuildingManager.IsInProgress)
                        {
                            islandBuildingManager.CompleteBuildInstant();
                        }
                        moveToNextIsland(true);
                        return true;
                    }
                }
            }

            // At the bonus position, both directions return to the roulette; only the left swipe
            // completes a building in progress first.
            if (currentPosition == CameraPositions.Bonus)
            {
                if (Input.mousePosition.x - touchPosition.x > Screen.width * 0.33f)
                {
                    if (swipeDuration < SWIPE_TIME)
                    {
                        MoveToScene(CameraPositions.Roulette);
                        return true;
                    }
                }
                else if (Input.mousePosition.x - touchPosition.x < -Screen.width * 0.33f)
                {
                    if (swipeDuration < SWIPE_TIME)
                    {
                        if (islandBuildingManager.IsInProgress)
                        {
                            islandBuildingManager.CompleteBuildInstant();
                        }
                        MoveToScene(CameraPositions.Roulette);
                        return true;
                    }
                }
            }

            // At other positions a right swipe returns to the roulette unless an island move is
            // starting, and a left swipe goes to the island.
            if (Input.mousePosition.x - touchPosition.x > Screen.width * 0.33f)
            {
                if (swipeDuration < SWIPE_TIME && !startMoveToIsland)
                {
                    if (islandBuildingManager.IsInProgress)
                    {
                        islandBuildingManager.CompleteBuildInstant();
                    }
                    MoveToScene(CameraPositions.Roulette);
                    return true;
                }
            }
            else if (Input.mousePosition.x - touchPosition.x < -Screen.width * 0.33f)
            {
                if (swipeDuration < SWIPE_TIME && !IsSceneFormsHided)
                {
                    MoveToScene(CameraPositions.Island);
                    return true;
                }
            }
        }

        return false;
    }

    public void ShowLoadingScreen()
    {
        loadingScreen.SetVisible(true);
        loadingScreen.ShowLoginForm();
    }

    public void HideLoadingScreen()
    {
        loadingScreen.SetVisible(false);
    }

    public void LogOut()
    {
        SocialNetworkManager.Instance.LogOut();
    }

    /// <summary>
    /// Hides the loading screen and shows the tutorial form when it exists; the flag is set only
    /// when the form was shown.
    /// </summary>
    public void ShowTutorialForm()
    {
        loadingScreen.SetVisible(false);
        TutorialForm tutorialForm = this.Get(FormType.TutorialForm) as TutorialForm;
        if (tutorialForm != null)
        {
            tutorialForm.Show();
            this.IsTutorialFormShow = true;
        }
    }

    /// <summary>
    /// Hides the tutorial form and then shows the lobby forms, with the roulette transition only
    /// when showRoulette is true.
    /// </summary>
    public void HideTutorialForm(bool showRoulette)
    {
        TutorialForm tutorialForm = this.Get(FormType.TutorialForm) as TutorialForm;
        if (tutorialForm != null)
        {
            tutorialForm.Hide();
            this.IsTutorialFormShow = false;
        }

        ShowLobbyForms(showRoulette);
    }

    /// <summary>
    /// Hides the loading screen on every call, but shows the lobby only once. A player without a
    /// name gets the player form instead, and isLobbyFormShown stays false, so a later call runs
    /// the full setup. Otherwise it may request Facebook boxes, shows the three persistent forms,
    /// caches roulette and shop, and sets banner priorities.
    /// </summary>
    public void ShowLobbyForms(bool showRoulette = true)
    {
        loadingScreen.SetVisible(false);
        if (isLobbyFormShown)
        {
            return;
        }

        if (PlayerData.playerName.Length == 0)
        {
            GuiForm playerForm = this.Get(FormType.PlayerForm);
            if (playerForm != null)
            {
                playerForm.Show();
            }

            return;
        }

        // These boxes go through OpenMessageBox, so before the boxes are ready only the
        // higher-priority one is kept; FacebookConnected has priority 1, which beats JoinCommunity
        // at 2.
        if (SocialNetworkManager.Instance.IsLoginned && !isFbConnectFirstTime)
        {
            this.OpenMessageBox(MessageBoxType.FacebookConnected);
        }

        if (SocialNetworkManager.Instance.IsLoginned && !IsPlayerJoinToCommunity && tutorialManager.CanShowJoinFb())
        {
            this.OpenMessageBox(MessageBoxType.JoinCommunity);
        }

        infoPanelForm = this.Get(FormType.InfoPanelForm) as InfoPanelForm;
        if (infoPanelForm != null)
        {
            infoPanelForm.Show();
        }

        settingsForm = this.Get(FormType.SettingsForm) as SettingsForm;
        if (settingsForm != null)
        {
            settingsForm.Show();
        }

        sceneSelectorForm = this.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
        if (sceneSelectorForm != null)
        {
            sceneSelectorForm.Show();
        }

        rouletteForm = this.Get(FormType.RouletteForm) as RouletteForm;
        shopForm = this.Get(FormType.ShopForm) as ShopForm;

        // OnFormOpen starts a transition to the roulette form, completed over the next frames by
        // FormUpdate.
        if (showRoulette)
        {
            OnFormOpen(FormType.RouletteForm);
        }

        if (!IsRateApp)
        {
            this.SetBannerImagePriority("like_app", 0);
            this.SetBannerImagePriority("rate_app", 0);
        }

        // Princess banners are raised only while the last island id is below 5.
        if (IslandCollection.Instance.LastIslandId < 5)
        {
            if (PrincessProgress == -1)
            {
                this.SetBannerImagePriority("princess_1", 0);
            }
            else if (PrincessProgress >= 0 && PrincessProgress <= 4)
            {
                this.SetBannerImagePriority("princess_2", 0);
            }
            else if (PrincessProgress == 5)
            {
                this.SetBannerImagePriority("princess_3", 0);
            }
        }

        isLobbyFormShown = true;
    }

    /// <summary>
    /// Records the target form, hides the current one and disables the EventSystem until FormUpdate
    /// finishes the transition.
    /// </summary>
    public void OnFormOpen(FormType formType)
    {
        nextForm = formType;
        HideCurrentForm();
        GetEventSystem().enabled = false;
        isInTransition = true;
    }
    
    #region MessageBokx
    /// <summary>
    /// Form waiting to replace the top of openedForms; FormType.None means no pending switch.
    /// </summary>
    private FormType nextForm;
    /// <summary>
    /// Until this is true, OpenMessageBox only remembers one pending request and shows nothing.
    /// </summary>
    private bool isMessageBoxReady;
    private MessageBoxType PreLoadingType;
    private object[] PreloadingTypeArgs;
    /// <summary>
    /// Lower numbers win while boxes are not ready; for example, a pending Sale at 3 is replaced by
    /// FacebookConnected at 1 but not by RateApp at 4. Types not listed cannot be the first pending
    /// request.
    /// </summary>
    private Dictionary<MessageBoxType, int> MessageBoxPriority = new Dictionary<MessageBoxType, int>() {
                                                                                                       { MessageBoxType.FacebookConnected, 1},
                                                                                                       { MessageBoxType.JoinCommunity, 2},
                                                                                                       { MessageBoxType.Sale, 3},
                                                                                                       { MessageBoxType.RateApp, 4},
                                                                                                       { MessageBoxType.OfferWall, 5},
                                                                                                       };
    #endregion

    private DailyMonitor dailyMonitor = null;

    /// <summary>
    /// Found lazily with FindObjectOfType and cached; it stays null when no DailyMonitor exists,
    /// and callers check for that.
    /// </summary>
    private DailyMonitor DailyMonitor
    {
        get
        {
            if (dailyMonitor == null)
            {
                dailyMonitor = UnityEngine.Object.FindObjectOfType<DailyMonitor>();
            }

            return dailyMonitor;
        }
    }

    /// <summary>
    /// This manager's own record of where the camera was last sent; it starts at Roulette and
    /// changes only at the end of MoveToScene.
    /// </summary>
    private CameraPositions currentPosition = CameraPositions.Roulette;

    public bool CheckCurrentCameraPosition(CameraPositions pos)
    {
        return pos == currentPosition;
    }

    /// <summary>
    /// Sends the camera to a position and opens the matching form, unless a tutorial rule, an equal
    /// position, a roulette animation or a ready island blocks it. From the island, when the shop
    /// has its own target it handles the move, and currentPosition stays unchanged.
    /// </summary>
    public void MoveToScene(CameraPositions position, bool checkTutorial = true)
    {
        if (!CanCloseAdvEvent() && !tutorialManager.CanSwipeInAdvTutorial && tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.RevengeStart && isAdvTutorialActive)
        {
            return;
        }

        // && binds tighter than ||, so this reads: (no restore in progress, tutorial incomplete
        // and neither waiting state) or (tutorial incomplete, roulette button usable and
        // checkTutorial). Both halves need an incomplete tutorial, so after the tutorial this
        // check never blocks.
        if (!tutorialManager.RestoreInProgress && !this.isTutorialComplete && tutorialManager.GetCurrentState() != TutorialState.HandOnWaitClick && tutorialManager.GetCurrentState() != TutorialState.ShowLineToChangePage ||
            !this.isTutorialComplete && canUseRouletteBtn && checkTutorial)
        {
            return;
        }

        // While the roulette animates, only the Attack, Theft and PvP positions may still be
        // entered.
        if (currentPosition == position || (IsRouletFormInAnimation() && position != CameraPositions.Attack && position != CameraPositions.Theft && position != CameraPositions.PvP))
        {
            return;
        }

        if (isIslandReady)
        {
            return;
        }

        if (currentPosition == CameraPositions.Island)
        {
            ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
            if (shopForm != null && shopForm.MoveToPosition == CameraPositions.Island)
            {
                shopForm.MoveToScene(position);
                return;
            }
        }

        CameraBehaviour.Instance.MoveTo(position);
        switch (position)
        {
            case CameraPositions.Roulette:
                OnFormOpen(FormType.RouletteForm);
                this.PlayAmbientSound(IslandCollection.Instance.CurrentIslandId.ToString(), false);
                break;
            case CameraPositions.Island:
                this.PlayAmbientSound(IslandCollection.Instance.CurrentIslandId.ToString(), true);
                OnFormOpen(FormType.ShopForm);
                this.PlaySound("move_to_island");
                if (this.DailyMonitor != null)
                {
                    this.DailyMonitor.UpdateState();
                }
                if (isTutorialComplete)
                {
                    IslandCollection.Instance.GetIsland(IslandCollection.Instance.GetCurrentIslandIndex(), IslandType.Main).VisibleGerb = true;
                }
                break;
            case CameraPositions.Attack:
                OnFormOpen(FormType.AttackForm);
                break;
            case CameraPositions.Theft:
                OnFormOpen(FormType.StealForm);
                break;
            case CameraPositions.Bonus:
                this.PlayAmbientSound("island_prize", true);
                ClientTransportManager.SendCommand("dailyBonusDataRequest");
                OnFormOpen(FormType.DailyBonusForm);
                this.PlaySound("move_to_island");
                break;
            case CameraPositions.PvP:
                OnFormOpen(FormType.AttackPVPForm);
                break;
        }

        currentPosition = position;
        this.CallTutorialAdvancedEventState(AdvancedTutorialStates.AfterFirstTutFinish);
    }

    /// <summary>
    /// Hides the top form at once through HideForce; an empty stack does nothing.
    /// </summary>
    private void MoveToRouletteForce()
    {
        if (this.openedForms.Count > 0)
        {
            var guiForm = Get(this.openedForms.Peek());
            if (guiForm != null)
            {
                guiForm.HideForce();
            }
        }
    }

    private bool isSceneFormsHided;
    /// <summary>
    /// True after HideSceneForms and false after ShowSceneForms; swipes and the graphics toggles
    /// are blocked while it is true.
    /// </summary>
    public bool IsSceneFormsHided
    {
        get
        {
            return this.isSceneFormsHided;
        }
        private set
        {
            this.isSceneFormsHided = value;
        }
    }

    /// <summary>
    /// Advances one pending scene-form change per frame until IsSceneFormsAnimationInited is
    /// cleared. Hiding: wait for the info panel and settings, show the target form on the first
    /// pass, then hide the roulette or shop once the target form is idle. Showing: wait for the
    /// target form, count down the delay, then show the persistent forms.
    /// </summary>
    private void SceneFormsUpdate()
    {
        if (IsSceneFormsAnimationInited)
        {
            bool isAnimation = false;

            if (IsSceneFormsHided)
            {
                if (infoPanelForm != null)
                {
                    isAnimation = infoPanelForm.IsInAnimation;
                }

                if (settingsForm != null)
                {
                    isAnimation = isAnimation || settingsForm.IsInAnimation;
                }

                if (isAnimation)
                {
                    return;
                }

                // With no target form, as for FormType.None, the hide path ends at once after
                // hiding the persistent forms.
                GuiForm form = this.Get(SceneFormType);
                if (form != null)
                {
                    // The first pass shows the target form and returns with the flag still set, so
                    // the next frame continues with the roulette or shop step.
                    if (!IsSceneFormShowed)
                    {
                        form.Show();
                        IsSceneFormShowed = true;
                        return;
                    }
                    else if (!form.IsInAnimation)
                    {
                        if (CameraBehaviour.Instance.CurrentPosition == CameraPositions.Roulette)
                        {
                            if (rouletteForm != null)
                            {
                                if (rouletteForm.IsInAnimation)
                                {
                                    return;
                                }

                                rouletteForm.HideSimple();
                            }
                        }
                        else if (CameraBehaviour.Instance.CurrentPosition == CameraPositions.Island && this.SceneFormType == FormType.MapForm)
                        {
                            if (shopForm != null)
                            {
                                if (shopForm.IsInAnimation)
                                {
                                    return;
                                }

                                shopForm.Hide();
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                GuiForm form = this.Get(SceneFormType);
                if (form != null)
                {
                    isAnimation = form.IsInAnimation;
                }

                if (isAnimation)
                {
                    return;
                }

                // The countdown uses frame time; the default 0.25 seconds is about 15 frames at 60
                // frames per second.
                if (this.sceneShowDelay > 0.0f)
                {
                    this.sceneShowDelay -= Time.deltaTime;
                    return;
                }

                if (infoPanelForm != null)
                {
                    infoPanelForm.Show();
                }

                this.SettingsFormController.Show();

                if (sceneSelectorForm != null)
                {
                    sceneSelectorForm.Show();
                }

                this.SceneFormType = FormType.None;
                this.sceneShowDelay = SCENE_DELAY;
                this.IsSceneFormShowed = false;
            }

            this.IsSceneFormsAnimationInited = false;
        }
    }

    private bool IsSceneFormsAnimationInited;
    private FormType SceneFormType;
    private float sceneShowDelay = SCENE_DELAY;
    private bool IsSceneFormShowed;

    public void HideSceneForms()
    {
        this.HideSceneForms(FormType.None);
    }

    /// <summary>
    /// Hides the info panel, settings and scene selector and starts SceneFormsUpdate with the given
    /// target form. Requests are refused while another one is still running, and typed requests
    /// while an island is ready.
    /// </summary>
    public void HideSceneForms(FormType type)
    {
        if (IsSceneFormsAnimationInited || (isIslandReady && type != FormType.None))
        {
            return;
        }

        if (infoPanelForm != null)
        {
            infoPanelForm.Hide();
        }

        this.SettingsFormController.Hide();

        if (sceneSelectorForm != null)
        {
            sceneSelectorForm.Hide();
        }

        IsSceneFormsHided = true;
        this.SceneFormType = type;

        IsSceneFormsAnimationInited = true;
    }

    public void ShowSceneForms()
    {
        this.ShowSceneForms(FormType.None);
    }

    /// <summary>
    /// Reverses HideSceneForms: it shows the roulette, or the shop when closing the map on the
    /// island, hides the target form at once, and lets SceneFormsUpdate bring back the persistent
    /// forms. At the roulette it uses rouletteForm without a null check, so ShowLobbyForms must
    /// have cached it.
    /// </summary>
    public void ShowSceneForms(FormType type)
    {
        if (IsSceneFormsAnimationInited || (isIslandReady && type != FormType.None))
        {
            return;
        }

        if (CameraBehaviour.Instance.CurrentPosition == CameraPositions.Roulette)
        {
            rouletteForm.SetWaitAnimationTime(type);
            rouletteForm.ShowSimple();
        }
        else if (CameraBehaviour.Instance.CurrentPosition == CameraPositions.Island && type == FormType.MapForm)
        {
            shopForm.Show();
        }

        GuiForm form = this.Get(type);
        if (form != null)
        {
            form.Hide();
        }

        IsSceneFormsHided = false;
        this.SceneFormType = type;

        IsSceneFormsAnimationInited = true;
    }

    public bool IsFormAnimationActive()
    {
        return IsSceneFormsAnimationInited;
    }

    /// <summary>
    /// Consumes the news trigger once the lobby is shown, no transition runs and the tutorial is
    /// complete, and opens the news form as a scene form.
    /// </summary>
    private void NewsFormUpdate()
    {
        if (IsNewsFormTriggered && isLobbyFormShown && !isInTransition && tutorialManager.Complete)
        {
            IsNewsFormTriggered = false;
            this.HideSceneForms(FormType.NewsForm);
        }
    }

    public bool IsMainEnemyAttack()
    {
        AttackPVPForm attackPvpForm = this.Get(FormType.AttackPVPForm) as AttackPVPForm;
        if (attackPvpForm != null)
        {
            return attackPvpForm.IsMainDragonAttack;
        }

        return false;
    }

    public void MainEnemyAttackEnd()
    {
        AttackPVPForm attackPvpForm = this.Get(FormType.AttackPVPForm) as AttackPVPForm;
        if (attackPvpForm != null)
        {
            attackPvpForm.MainEnemyAttackEnd();
        }
    }

    public bool isTutorialComplete
    {
        get
        {
            return this.tutorialManager.Complete;
        }
    }

    /// <summary>
    /// Builds a news text from the key news_message_ plus the type number, filling in the building
    /// name in lower case, the translated island name, the value or the island id, depending on the
    /// type. PresentedGift adds the value to the key, for example news_message_N_3 for value 3.
    /// None picks one of 18 random friend messages, since Random.Range excludes 18. Unhandled types
    /// return the enum name.
    /// </summary>
    public string GetNewsMessage(NewsMessageType type, int value, int islandId)
    {
        switch (type)
        {
            case NewsMessageType.TryAttack:
            case NewsMessageType.TryStealGold:
            case NewsMessageType.TryStealSpin:
            case NewsMessageType.YourDragonLose:
            case NewsMessageType.InviteToPveBattle:
            case NewsMessageType.PvPAttacked:
            case NewsMessageType.AngryDragonDidNothing:
            case NewsMessageType.PVEHelp:
            case NewsMessageType.FriendJoined:
                return localizationManager.Translate("news_message_" + (int)type);
            case NewsMessageType.DestroyBuilding:
            case NewsMessageType.DamageBuilding:
                return string.Format(localizationManager.Translate("news_message_" + (int)type), GetBuildingName((BuildingType)value).ToLower());
            case NewsMessageType.AngryDragonDestroyedBuilding:
            case NewsMessageType.AngryDragonDamagedBuilding:
                return string.Format(localizationManager.Translate("news_message_" + (int)type), GetBuildingName((BuildingType)value).ToLower(), localizationManager.Translate("island_" + islandId));
            case NewsMessageType.StealGold:
            case NewsMessageType.StealSpin:
            case NewsMessageType.YourDragonWonAndGetAttack:
            case NewsMessageType.YourDragonWonAndGetDefence:
            case NewsMessageType.YourDragonWon:
                return string.Format(localizationManager.Translate("news_message_" + (int)type), value);
            case NewsMessageType.TournamentWin:
            case NewsMessageType.TournamentEnds:
                return string.Format(localizationManager.Translate("news_message_" + (int)type), islandId);
            case NewsMessageType.PresentedGift:
                return localizationManager.Translate("news_message_" + (int)type + "_" + value);
            case NewsMessageType.HalloweenEvent:
                return string.Format(localizationManager.Translate("news_message_" + (int)type), value);
            case NewsMessageType.None:
                return localizationManager.Translate("friend_random_message_" + UnityEngine.Random.Range(0, 18));
            default:
                return Enum.GetName(typeof(NewsMessageType), type);
        }
    }

    public string GetBuildingName(BuildingType type)
    {
        return localizationManager.Translate(pathBuilder.GetBuildingName(type));
    }

    /// <summary>
    /// Looks the settings form up on first use and caches it; nothing happens when it does not
    /// exist.
    /// </summary>
    public void SetNotification(SettingsMenuEnum type, int value)
    {
        if (settingsForm == null)
        {
            settingsForm = this.Get(FormType.SettingsForm) as SettingsForm;
        }

        if (settingsForm != null)
        {
            settingsForm.SetNotification(type, value);
        }
    }

    /// <summary>
    /// Away from the island, it tells the shop to open when shown and moves the camera there; on
    /// the island, it opens the shop directly.
    /// </summary>
    public void OpenIslandShop()
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        {
            if (currentPosition != CameraPositions.Island)
            {
                shopForm.OpenShopOnShow = true;
                MoveToScene(CameraPositions.Island);
            }
            else
            {
                shopForm.PlayUp();
            }
        }
    }

    public void AddMedalToPlayer(int coinCount)
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        {
            shopForm.SetAvatarData(coinCount);
        }
    }

    /// <summary>
    /// Sets the island the map should show and opens the map as a scene form, which also hides the
    /// persistent forms.
    /// </summary>
    public void OpenMapFormAtIslandId(int islandId)
    {
        MapForm mapForm = this.Get(FormType.MapForm) as MapForm;
        if (mapForm != null)
        {
            mapForm.IslandShowId = islandId;
        }

        this.HideSceneForms(FormType.MapForm);
    }

    public void SetMapFormIgnoreSwipe(bool swipe)
    {
        MapForm mapForm = this.Get(FormType.MapForm) as MapForm;
        if (mapForm != null)
        {
            mapForm.SetIgnoreSwipe(swipe);
        }
    }

    public void OpenDragonDefenseForm(int islandId, DragonDefenseType type)
    {
        DragonDefenseForm dragonDefenseForm = this.Get(FormType.DragonDefenseForm) as DragonDefenseForm;
        if (dragonDefenseForm != null)
        {
            dragonDefenseForm.IslandId = islandId;
            dragonDefenseForm.DefenseType = type;
            dragonDefenseForm.Show();
        }
    }

    /// <summary>
    /// Records a hide request for RouletteGraphicUpdate; requests are ignored while scene forms are
    /// hidden or the tutorial is unfinished.
    /// </summary>
    public void HideRouletteGraphic()
    {
        if (IsSceneFormsHided || !isTutorialComplete)
        {
            return;
        }

        showRouleteGraphic = false;
        isRouleteGraphicInited = true;
    }

    public void ShowRouletteGraphic()
    {
        if (IsSceneFormsHided || !isTutorialComplete)
        {
            return;
        }

        showRouleteGraphic = true;
        isRouleteGraphicInited = true;
    }

    /// <summary>
    /// Applies a pending show or hide to the form for the camera's position and to the three
    /// persistent forms. A hide waits until all four exist and are idle, retrying each frame, while
    /// a show applies at once to whichever exist. Positions other than Roulette, Island and Bonus
    /// have no position form.
    /// </summary>
    private void RouletteGraphicUpdate()
    {
        if (isRouleteGraphicInited)
        {
            GuiForm form = null;
            switch (CameraBehaviour.Instance.CurrentPosition)
            {
                case CameraPositions.Roulette:
                    form = this.Get(FormType.RouletteForm);
                    break;
                case CameraPositions.Island:
                    form = this.Get(FormType.ShopForm);
                    break;
                case CameraPositions.Bonus:
                    form = this.Get(FormType.DailyBonusForm);
                    break;
            }

            if (!showRouleteGraphic)
            {
                if (form == null || form.IsInAnimation ||
                    sceneSelectorForm == null || sceneSelectorForm.IsInAnimation ||
                    settingsForm == null || settingsForm.IsInAnimation ||
                    infoPanelForm == null || infoPanelForm.IsInAnimation)
                {
                    return;
                }

                form.HideSimple();
                sceneSelectorForm.HideSimple();
                settingsForm.HideSimple();
                infoPanelForm.HideSimple();
            }
            else
            {
                if (form != null)
                {
                    form.ShowSimple();
                }

                if (sceneSelectorForm != null)
                {
                    sceneSelectorForm.ShowSimple();
                }

                if (settingsForm != null)
                {
                    settingsForm.ShowSimple();
                }

                if (infoPanelForm != null)
                {
                    infoPanelForm.ShowSimple();
                }
            }

            isRouleteGraphicInited = false;
        }
    }

    /// <summary>
    /// Only players whose last island id is above 1 get the registration box; others get the
    /// tutorial message saying tournaments are not ready.
    /// </summary>
    public void ShowTournamentForm()
    {
        if (IslandCollection.Instance.LastIslandId > 1)
        {
            this.OpenMessageBox(MessageBoxType.TournamentsRegistration);
        }
        else
        {
            TutorialManager.Instance.CallAdvancedEventState(AdvancedTutorialStates.ShowTournamentNotReadyMessage, false);
        }
    }

    public void ShowSpecialEventForm()
    {
        this.OpenMessageBox(MessageBoxType.Halloween);
    }

    public bool IsSpecialEventActive()
    {
        if (sceneSelectorForm != null)
        {
            return sceneSelectorForm.IsSpecialEventActive();
        }

        return false;
    }

    /// <summary>
    /// Opens the spin and gold shop as a scene form and returns to the roulette. It is ignored
    /// while the roulette animates or an advanced tutorial step cannot be closed, and does nothing
    /// before the tutorial is complete.
    /// </summary>
    public void OpenSpinGoldShop()
    {
        if (IsRouletFormInAnimation() || !CanCloseAdvEvent() && isAdvTutorialActive)
        {
            return;
        }

        if (isTutorialComplete)
        {
            this.HideSceneForms(FormType.SpinGoldShop);
            MoveToScene(CameraPositions.Roulette);
            AnalyticsManager.instance.SendCallToAction(false, "WheelFortune", "EnterStoreBtn");
        }
    }

    /// <summary>
    /// Finishes a transition over at least two frames: once the old top form stops animating,
    /// OpenNextForm swaps it. When the new top form is also idle, the scene selector is synced, the
    /// transition ends and input is enabled again. openedForms must hold at least one entry while a
    /// transition runs.
    /// </summary>
    private void FormUpdate()
    {
        if (isInTransition)
        {
            if (nextForm != FormType.None)
            {
                if (!IsInAnimation(openedForms.Peek()))
                {
                    OpenNextForm();
                }
            }
            else
            {
                if (!IsInAnimation(openedForms.Peek()))
                {
                    if (sceneSelectorForm != null)
                    {
                        sceneSelectorForm.SetState(openedForms.Peek());
                    }

                    isInTransition = false;
                    GetEventSystem().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Hides the current top form. Attack, steal and PvP screens also hide the persistent scene
    /// forms; any other target only resets the scene selector's highlight.
    /// </summary>
    private void HideCurrentForm()
    {
        if (openedForms.Count > 0)
        {
            var guiForm = Get(openedForms.Peek());
            if (guiForm != null)
            {
                guiForm.Hide();
            }
        }

        if (nextForm == FormType.AttackForm || nextForm == FormType.StealForm || nextForm == FormType.AttackPVPForm)
        {
            this.HideSceneForms();
        }
        else
        {
            if (sceneSelectorForm != null)
            {
                sceneSelectorForm.SetState(FormType.None);
            }
        }
    }

    /// <summary>
    /// Replaces the top of the stack with the pending form and shows it. When leaving attack or
    /// steal, ShowSceneForms restores the persistent forms, and SceneFormType is then set to the
    /// new form, so SceneFormsUpdate waits for that form's animation before reshowing them.
    /// </summary>
    private void OpenNextForm()
    {
        if (nextForm != FormType.None)
        {
            FormType form = openedForms.Pop();
            if (form == FormType.AttackForm || form == FormType.StealForm)
            {
                var guiForm = Get(nextForm);
                if (guiForm != null)
                {
                    guiForm.Show();
                }

                this.ShowSceneForms();

                SceneFormType = nextForm;
            }
            else
            {
                var guiForm = Get(nextForm);
                if (guiForm != null)
                {
                    guiForm.Show();
                }
            }
            openedForms.Push(nextForm);
            nextForm = FormType.None;
        }
    }

    /// <summary>
    /// The only way the stack grows, since transitions only replace its top.
    /// </summary>
    public void RegisterForm(FormType formType)
    {
        this.openedForms.Push(formType);
    }

    /// <summary>
    /// Unknown form types count as not animating.
    /// </summary>
    public bool IsInAnimation(FormType formType)
    {
        var guiForm = Get(formType);
        if (guiForm != null)
        {
            return guiForm.IsInAnimation;
        }

        return false;
    }

    /// <summary>
    /// Includes the prize effect; before ShowLobbyForms caches the roulette it reports false.
    /// </summary>
    public bool IsRouletFormInAnimation()
    {
        if (rouletteForm != null)
        {
            return rouletteForm.IsInAnimationOrPrizeEffect;
        }
        return false;
    }

    /// <summary>
    /// Passes the state to the roulette and collections forms and marks the main enemy box as set
    /// up, which stops the two roulette prompts in Update.
    /// </summary>
    public void SetMainEnemyInfoState(MainEnemyInfoState mainEnemyState)
    {
        if (rouletteForm != null)
        {
            rouletteForm.SetMainEnemyInfoState(mainEnemyState);
        }

        CollectionsForm collectionsForm = this.Get(FormType.CollectionsForm) as CollectionsForm;
        if (collectionsForm != null)
        {
            collectionsForm.SetMainEnemyInfoState(mainEnemyState);
        }

        this.MainEnemyDragonMBInited = true;
    }

    public void BonusButtonClicked(bool enable)
    {
        if (sceneSelectorForm != null)
        {
            sceneSelectorForm.BonusButtonClicked(enable);
        }
    }

    public void ShowGameBonusButtons()
    {
        if (sceneSelectorForm != null)
        {
            sceneSelectorForm.ShowGameBonusesButton();
        }
    }

    public void CheckGameBonusButtons()
    {
        if (sceneSelectorForm != null)
        {
            sceneSelectorForm.CheckGameBonusesButton();
        }
    }

    public bool GiftEffectPlaying()
    {
        if (sceneSelectorForm != null)
        {
            return sceneSelectorForm.GiftEffectPlaying();
        }
        return false;
    }

    public bool SaleTimerActive()
    {
        if (sceneSelectorForm != null)
        {
            return sceneSelectorForm.SaleActive();
        }

        return false;
    }

    public void SaleButtonEnable(bool enable)
    {
        if (sceneSelectorForm != null)
        {
            sceneSelectorForm.SaleButtonEnable(enable);
        }
    }

    public bool SaleButtonActive()
    {
        if (sceneSelectorForm != null)
        {
            return sceneSelectorForm.SaleButtonActive();
        }
        return false;
    }

    public bool IsOpened(FormType formType)
    {
        if (openedForms.Count == 0)
        {
            return false;
        }

        return openedForms.Peek() == formType;
    }

    public FormType GetCurrentForm()
    {
        if (openedForms.Count == 0)
        {
            return FormType.None;
        }

        return openedForms.Peek();
    }

    /// <summary>
    /// Reports a box type only while a message box form is on top of the stack; the large box is
    /// checked before the small one.
    /// </summary>
    public MessageBoxType GetCurrenMessageBox()
    {
        if (GetCurrentForm() == FormType.MessageBoxSmall ||
            GetCurrentForm() == FormType.MessageBox)
        {
            if (messageBox != null && messageBox.IsOpened)
            {
                return messageBox.MessageBoxType;
            }
            else if (messageBoxSmall != null && messageBoxSmall.IsOpened)
            {
                return messageBoxSmall.MessageBoxType;
            }
        }

        return MessageBoxType.None;
    }

    /// <summary>
    /// Setting it true opens the pending request, if any, through the normal OpenMessageBox path.
    /// </summary>
    public bool IsMessageBoxReady
    {
        get
        {
            return isMessageBoxReady;
        }
        set
        {
            isMessageBoxReady = value;
            if (value && PreLoadingType != MessageBoxType.None)
            {
                OpenMessageBox(PreLoadingType, PreloadingTypeArgs);
            }
        }
    }

    public void OpenMessageBox(MessageBoxType type)
    {
        this.OpenMessageBox(type, null);
    }

    /// <summary>
    /// Before the boxes are ready, it only keeps the request that wins on priority. Afterwards it
    /// finds both boxes, re-enables the large box's close button, turns autospin off and routes the
    /// type to the small or large box. Each route shows nothing when the same type is already set
    /// or the tutorial is unfinished.
    /// </summary>
    public void OpenMessageBox(MessageBoxType type, params object[] args)
    {
        if (isMessageBoxReady == false)
        {
            if (PreLoadingType == MessageBoxType.None)
            {
                if (MessageBoxPriority.ContainsKey(type))
                {
                    PreLoadingType = type;
                    PreloadingTypeArgs = args;
                }
                else
                {
                    Logger.Send("No such MessageBox in priority type: " + type, ErrorLevel.warning);
                }
            }
            else
            {
                // With a request already pending, a type missing from the priority table counts as
                // int.MaxValue and never replaces it.
                int currentPriority;
                if (!MessageBoxPriority.TryGetValue(type, out currentPriority))
                {
                    currentPriority = int.MaxValue;
                }
                // Strictly lower wins, so a request of equal priority keeps the earlier one.
                if (currentPriority < MessageBoxPriority[PreLoadingType])
                {
                    PreLoadingType = type;
                    PreloadingTypeArgs = args;
                }
            }
            return;
        }


        if (messageBox == null)
        {
            messageBox = this.Get(FormType.MessageBox) as MessageBox;
        }

        if (messageBoxSmall == null)
        {
            messageBoxSmall = this.Get(FormType.MessageBoxSmall) as MessageBoxSmall;
        }

        if (messageBox != null)
        {
            messageBox.EnableCloseButton(true);
        }

        // Autospin is turned off on every call after the boxes are ready, even when no box ends up
        // shown.
        EnableAutoSpin(false);
        switch (type)
        {
            case MessageBoxType.OutOfSpins:
            case MessageBoxType.OutOfGold:
            case MessageBoxType.FreeSpinFrame:
            case MessageBoxType.Exit:
            case MessageBoxType.OutOfKeys:
            case MessageBoxType.AutoSpinMode:
            case MessageBoxType.FreeGoldFrame:
            case MessageBoxType.Promocode:
            case MessageBoxType.OutOfAds:
            case MessageBoxType.TextMessageBox:
            case MessageBoxType.Dialog:
            case MessageBoxType.OfferWall:
                // Small boxes of these types appear only when no scene-form change is pending, or
                // while the roulette animates; messageBoxSmall is used without a null check here.
                if (IsSceneFormsAnimationInited == false || IsRouletFormInAnimation())
                {
                    messageBoxSmall.SetBaseImage(MessageBoxBaseImage.Base);
                    messageBoxSmall.SetMessageBoxType(type);
                    messageBoxSmall.SetParams(args);
                    messageBoxSmall.Show();
                }
                break;
            case MessageBoxType.CantConnectToFb:
            case MessageBoxType.DisconnectFB:
            case MessageBoxType.MapUnlock:
                if (messageBoxSmall != null)
                {
                    if (messageBoxSmall.MessageBoxType != type && isTutorialComplete)
                    {
                        messageBoxSmall.SetBaseImage(MessageBoxBaseImage.Base);
                        messageBoxSmall.SetMessageBoxType(type);
                        messageBoxSmall.SetParams(args);
                        messageBoxSmall.Show();
                    }
                }
                break;
            case MessageBoxType.Blank:
            case MessageBoxType.FacebookConnect:
            case MessageBoxType.FriendList:
            case MessageBoxType.RateApp:
            case MessageBoxType.Profile:
            case MessageBoxType.JoinCommunity:
            case MessageBoxType.Dragons:
            case MessageBoxType.PresentList:
            case MessageBoxType.Abilities:
            case MessageBoxType.Sale:
            case MessageBoxType.EggPrize:
            case MessageBoxType.TutorialBuy:
            case MessageBoxType.MainEnemyFrame:
            case MessageBoxType.LikeApp:
            case MessageBoxType.SaleAttacks:
            case MessageBoxType.InfinitySpins:
            case MessageBoxType.FacebookConnected:
            case MessageBoxType.TournamentsRegistration:
            case MessageBoxType.TournamentsInfo:
            case MessageBoxType.DailyBonus:
            case MessageBoxType.DragonUnlock:
            case MessageBoxType.PrincessFrame:
            case MessageBoxType.Halloween:
                if (messageBox != null)
                {
                    // && binds tighter than ||: the box opens for a new type after the tutorial
                    // outside the daily-bonus click step, or for TutorialBuy during the
                    // BuildBanner tutorial state whatever else holds.
                    if (messageBox.MessageBoxType != type && isTutorialComplete && tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.DayliBonusCallToClick ||
                        (tutorialManager.GetCurrentState() == TutorialState.BuildBanner && type == MessageBoxType.TutorialBuy))
                    {
                        messageBox.SetBaseImage(MessageBoxBaseImage.Base);
                        messageBox.SetMessageBoxType(type);
                        messageBox.SetParams(args);
                        messageBox.Show();
                        if (type == MessageBoxType.FriendList)
                        {
                            messageBox.EnableCloseButton(false);
                        }
                    }
                }
                break;
            case MessageBoxType.Settings:
                if (messageBox != null)
                {
                    if (messageBox.MessageBoxType != type && isTutorialComplete)
                    {
                        messageBox.SetBaseImage(MessageBoxBaseImage.Blue);
                        messageBox.SetMessageBoxType(type);
                        messageBox.SetParams(args);
                        messageBox.Show();
                    }
                }

                break;

            default:
                Logger.Send("OpenMessageBox unsupported MessageBoxType: " + type, ErrorLevel.warning);
                break;
        }
    }

    /// <summary>
    /// Packs title, body and the two callbacks into the argument array in that order and routes
    /// them as a small Dialog box.
    /// </summary>
    public void OpenDialogBox(string title, string body, Action yesClick, Action noClick)
    {
        OpenMessageBox(MessageBoxType.Dialog, title, body, yesClick, noClick);
    }

    /// <summary>
    /// When the large box has been cached, its state alone decides; the small box is checked only
    /// if the large one was never found.
    /// </summary>
    public bool IsMessageBoxOpen()
    {
        if (messageBox != null)
        {
            return messageBox.IsOpened;
        }

        if (messageBoxSmall != null)
        {
            return messageBoxSmall.IsOpened;
        }

        return false;
    }

    /// <summary>
    /// Notifies the LocalPushController found in the scene before quitting; FindObjectOfType
    /// returns null when none exists.
    /// </summary>
    public void QuitApplication()
    {
        this.Logger.Send("FromManager :: QuitApplication()");
        UnityEngine.Object.FindObjectOfType<LocalPush.LocalPushController>().OnApplicationExit();
        Application.Quit();
    }

    /// <summary>
    /// Handles the back button from the top layer down. It quits when the small box's type is Exit,
    /// closes an open small or large box, collapses the settings, then lets the current form handle
    /// it. When nothing consumes it, it opens the Exit box. Forms that are animating, attack or
    /// steal screens, and a roulette still spinning swallow the press.
    /// </summary>
    public void OnExitMessage()
    {
        if (messageBoxSmall != null)
        {
            if (messageBoxSmall.MessageBoxType == MessageBoxType.Exit)
            {
                QuitApplication();
            }

            if (messageBoxSmall.IsOpened)
            {
                messageBoxSmall.Hide();
                return;
            }
        }

        if (messageBox != null)
        {
            if (messageBox.IsOpened)
            {
                messageBox.Hide();
                return;
            }
        }

        this.ShowAttackNotification(false);

        if (!this.SettingsFormController.Collapsed)
        {
            this.SettingsFormController.Collapse();
            return;
        }

        // The scene form counts as current while it is shown; otherwise the stack's top is used,
        // so the stack must not be empty here.
        FormType currentFormType = this.IsSceneFormShowed ? this.SceneFormType : openedForms.Peek();
        GuiForm form = this.Get(currentFormType);
        if (form != null)
        {
            if (form.OnExitButton())
            {
                return;
            }

            if (form.IsInAnimation)
            {
                return;
            }

            if (currentFormType == FormType.AttackForm || currentFormType == FormType.StealForm)
            {
                return;
            }

            RouletteForm rForm = form as RouletteForm;
            if (rForm != null && rForm.IsInAnimationOrPrizeEffect)
            {
                return;
            }
        }

        OpenMessageBox(MessageBoxType.Exit);
    }

    /// <summary>
    /// Closes whichever boxes are open, refreshing each reference before hiding; both boxes must
    /// already be cached.
    /// </summary>
    public void HideMessageBox()
    {
        if (messageBox.IsOpened)
        {
            messageBox = this.Get(FormType.MessageBox) as MessageBox;
            messageBox.Hide();
        }

        if (messageBoxSmall.IsOpened)
        {
            messageBoxSmall = this.Get(FormType.MessageBoxSmall) as MessageBoxSmall;
            messageBoxSmall.Hide();
        }
    }

    /// <summary>
    /// Prefers the small box and closes the large one only when the small one is not open.
    /// </summary>
    public void HideTopMessageBox()
    {
        if (messageBoxSmall.IsOpened)
        {
            messageBoxSmall = this.Get(FormType.MessageBoxSmall) as MessageBoxSmall;
            messageBoxSmall.Hide();
        }
        else if (messageBox.IsOpened)
        {
            messageBox = this.Get(FormType.MessageBox) as MessageBox;
            messageBox.Hide();
        }
    }

    public void ShowInfoPanelEffect()
    {
        infoPanelForm = this.Get(FormType.InfoPanelForm) as InfoPanelForm;
        if (infoPanelForm != null)
        {
            infoPanelForm.ShowInfoPanelEffect();
        }
    }

    public void ShowSpinGoldShop()
    {
        SpinGoldShop spinGoldShop = this.Get(FormType.SpinGoldShop) as SpinGoldShop;
        if (spinGoldShop != null)
        {
            spinGoldShop.Show();
        }
    }

    public void SetSpinGoldShopType(ShopType type)
    {
        SpinGoldShop spinGoldShop = this.Get(FormType.SpinGoldShop) as SpinGoldShop;
        if (spinGoldShop != null)
        {
            spinGoldShop.SetShopType(type);
        }
    }

    #region NotifyForm
    private void ShowNotifyForm(string reward, string icon, string icon2)
    {
        NotifyForm notifyForm = this.Get(FormType.NotifyForm) as NotifyForm;
        if (notifyForm != null)
        {
            notifyForm.SetData(reward, icon, icon2);
            notifyForm.Show();
        }
    }
    #endregion

    /// <summary>
    /// Resolves sprite and material names stored on components in the scene against the loaded
    /// atlases, including inactive objects. The shared bundles must be loaded first, or sprites
    /// resolve to null. The IgnoreETCAlpha step runs last, so it clears materials the earlier loops
    /// may have assigned.
    /// </summary>
    public void LinkSprites(GameObject root)
    {
        ImageSpriteWeekReference[] images = root.GetComponentsInChildren<ImageSpriteWeekReference>(true);
        for (int i = 0; i < images.Length; i++)
        {
            GameObject go = images[i].gameObject;
            Image image = go.GetComponent<Image>();
            // A name missing from the atlas sets the sprite to null; the material changes only
            // when one is found.
            image.sprite = GetItemSprite(images[i].Sprite);
            Material material = GetItemMaterial(images[i].SpriteSheet);
            if (material != null)
            {
                image.material = material;
            }
        }

        ToggleSpriteWeekReference[] toggles = root.GetComponentsInChildren<ToggleSpriteWeekReference>(true);
        for (int i = 0; i < toggles.Length; i++)
        {
            GameObject go = toggles[i].gameObject;
            Toggle toggle = go.GetComponent<Toggle>();
            SpriteState spriteState = new SpriteState();
            // The toggle's pressed, highlighted and disabled sprites are all replaced; a missing
            // name gives null for that state.
            spriteState.pressedSprite = GetItemSprite(toggles[i].pressedSprite);
            spriteState.highlightedSprite = GetItemSprite(toggles[i].highlightedSprite);
            spriteState.disabledSprite = GetItemSprite(toggles[i].disabledSprite);

            toggle.spriteState = spriteState;
        }

        SpriteRendererWeekReference[] renderers = root.GetComponentsInChildren<SpriteRendererWeekReference>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            GameObject go = renderers[i].gameObject;
            SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
            renderer.sprite = GetItemSprite(renderers[i].Sprite);
            Material mat = GetItemMaterial(renderers[i].SpriteSheet);
            if (mat != null)
            {
                renderer.material = mat;
            }
        }

        // disable material component
        IgnoreETCAlpha[] etcIgnores = root.GetComponentsInChildren<IgnoreETCAlpha>(true);
        foreach (IgnoreETCAlpha item in etcIgnores)
        {
            if (item != null)
            {
                var go = item.gameObject;

                var image = go.GetComponent<Image>();
                if (image != null)
                {
                    image.material = null;
                }

                var rawImage = go.GetComponent<RawImage>();
                if (rawImage != null)
                {
                    rawImage.material = null;
                }

                var renderer = go.GetComponent<SpriteRenderer>();
                if (renderer != null)
                {
                    renderer.material = null;
                }
            }
        }
    }

    /// <summary>
    /// Sets each linked TextMeshPro text's font and shared material from TMPFontCatcher, changing
    /// each only when a match is found.
    /// </summary>
    public void LinkFonts(GameObject root)
    {
        TMPFontLink[] fonts = root.GetComponentsInChildren<TMPFontLink>(true);
        foreach (var item in fonts)
        {
            var tmpText = item.GetComponent<TextMeshProUGUI>();
            if (null == tmpText)
            {
                return;
            }

            var font = TMPFontCatcher.GetFont(item.fontName);
            if (font != null)
            {
                tmpText.font = font;
            }

            var material = TMPFontCatcher.GetMaterial(item.materialName);
            if (material != null)
            {
                tmpText.fontSharedMaterial = material;
            }
        }

        return;
    }

    #region IslandComplete & moveToIsland

    /// <summary>
    /// Shows the island-complete panel in the shop when the shop exists.
    /// </summary>
    public void IslandComplete(int currentIslandId, int nextIslandId)
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        {
            shopForm.ShowIslandCompletePanel(currentIslandId, nextIslandId);
        }
    }

    /// <summary>
    /// While the next island is pending, a swipe only hides the completion panel. Otherwise, with
    /// the shop not raised, it steps one island forward or back within 0 and the maximum index and
    /// starts loading around the target. From index 2 with maximum 4, forward targets 3 and loads
    /// islands 3 to 5 that exist.
    /// </summary>
    private void moveToNextIsland(bool forward)
    {
        if (islandBuildingManager.IsWaitNextIsland)
        {
            ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
            if (shopForm != null)
            {
                shopForm.HideIslandCompletePanel();
            }
        }
        else
        {
            ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
            if (shopForm != null && !shopForm.UpState)
            {
                int currIslandIdx = IslandCollection.Instance.GetCurrentIslandIndex();
                int maxIslandIdx = IslandCollection.Instance.GetMaxIslandIndex();
                if (forward)
                {
                    if (maxIslandIdx > currIslandIdx)
                    {
                        shopForm.TryHideAvatar();
                        shopForm.TryHideBalloons();
                        shopForm.TryHideRepairButtons();
                        currIslandIdx++;
                        this.moveToIslandId = currIslandIdx;
                        LoadAllNearestIslands(currIslandIdx, true);
                    }
                }
                else
                {
                    if (currIslandIdx > 0)
                    {
                        shopForm.TryHideAvatar();
                        shopForm.TryHideBalloons();
                        shopForm.TryHideRepairButtons();
                        currIslandIdx--;
                        this.moveToIslandId = currIslandIdx;
                        LoadAllNearestIslands(currIslandIdx, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads the target island and the next two that exist and are not loaded yet. Only the target
    /// shows the indicator and subscribes the swipe or move handler. An already loaded target calls
    /// the swipe handler directly, whatever isSwipe says.
    /// </summary>
    private void LoadAllNearestIslands(int currIslandIdx, bool isSwipe)
    {
        int islandsCount = IslandCollection.Instance.islandDataList.Count;
        for (int i = 0; i < islandsCount; i++)
        {
            if (i >= currIslandIdx && i <= currIslandIdx + 2)
            {
                if (!IslandCollection.Instance.IsIslandLoaded(i))
                {
                    IslandData islandData;
                    if (IslandCollection.Instance.islandDataList.TryGetValue(i, out islandData))
                    {
                        if (i == currIslandIdx)
                        {
                            this.isSwipeLoadActive = true;
                            this.ShowIslandLoadingIndicator(true);
                            if (isSwipe)
                            {
                                IslandCollection.Instance.onIslandLoadReady += onSwipeIslandLoadReady;
                            }
                            else
                            {
                                IslandCollection.Instance.onIslandLoadReady += onMoveIslandLoadReady;
                            }
                        }
                        IslandCollection.Instance.LoadIsland(islandData);
                    }
                }
                else
                {
                    if (i == currIslandIdx)
                    {
                        IslandData islandData;
                        if (IslandCollection.Instance.islandDataList.TryGetValue(i, out islandData))
                        {
                            // On the moveToIsland path with a loaded island, moveToIslandId is
                            // already -1, so this call returns at the id check without moving.
                            this.onSwipeIslandLoadReady(islandData, EventArgs.Empty);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ignores ready events for other islands, such as the neighbours loaded alongside. For the
    /// target, it clears the pending id, moves there, starts its ambient sound, updates the shop,
    /// unloads far islands, unhooks itself and clears the load flag.
    /// </summary>
    private void onSwipeIslandLoadReady(object sender, EventArgs args)
    {
        IslandData islandData = sender as IslandData;
        if (islandData == null || islandData.Id != this.moveToIslandId)
        {
            return;
        }
        this.ShowIslandLoadingIndicator(false);
        int id = this.moveToIslandId;
        this.moveToIslandId = -1;
        IslandCollection.Instance.GoToIsland(id, false);
        this.PlayAmbientSound(id.ToString(), true);
        OnChangeIsland(id);
        IslandCollection.Instance.UnloadAllFarIslands();

        IslandCollection.Instance.onIslandLoadReady -= onSwipeIslandLoadReady;
        this.isSwipeLoadActive = false;
    }

    /// <summary>
    /// -1 means no island and is ignored.
    /// </summary>
    public void ClearIslandSprites(int islandId)
    {
        if (islandId != -1)
        {
            ClearIslandBuildingSprite(islandId);
        }
    }

    /// <summary>
    /// With the shop not raised, it points the shop at the new island and starts the arrival wait.
    /// It also fires the two island-switch tutorial events and makes the island's coat of arms
    /// current and visible.
    /// </summary>
    private void OnChangeIsland(int currIslandIdx)
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null && !shopForm.UpState)
        {
            shopForm.SetCurrentIslandId(currIslandIdx);
            startMoveToIsland = true;
            this.CallTutorialAdvancedEventState(AdvancedTutorialStates.IslandSwitchChangeIslandToFirst);
            this.CallTutorialAdvancedEventState(AdvancedTutorialStates.IslandSwitchChangeIslandToSec);
            IslandCollection.Instance.GetIsland(IslandCollection.Instance.CurrentIslandId, IslandType.Main).UpdateGerb();
            if (!IslandCollection.Instance.GetIsland(IslandCollection.Instance.CurrentIslandId, IslandType.Main).VisibleGerb)
            {
                IslandCollection.Instance.GetIsland(IslandCollection.Instance.CurrentIslandId, IslandType.Main).VisibleGerb = true;
            }

            shopForm.CheckBuildings();
        }
    }

    /// <summary>
    /// -1 means no move pending; the ready handlers act only on events whose island id matches it.
    /// </summary>
    private int moveToIslandId = -1;
    private bool moveToIslandInstant = false;
    /// <summary>
    /// A loaded island is entered at once and the pending state cleared; in both cases the nearby
    /// islands are then loaded, and a not-yet-loaded target is entered by onMoveIslandLoadReady.
    /// </summary>
    public void moveToIsland(int islandIdx, bool instant)
    {
        moveToIslandId = islandIdx;
        moveToIslandInstant = instant;

        if (IslandCollection.Instance.IsIslandLoaded(islandIdx))
        {
            OnMoveToIsland(islandIdx, instant);
            moveToIslandId = -1;
            moveToIslandInstant = false;
        }

        LoadAllNearestIslands(islandIdx, false);
    }

    /// <summary>
    /// Like the swipe handler, but it enters the island with the stored instant flag and without
    /// the ambient sound and tutorial steps.
    /// </summary>
    private void onMoveIslandLoadReady(object sender, EventArgs args)
    {
        IslandData islandData = sender as IslandData;
        if (islandData == null || islandData.Id != this.moveToIslandId)
        {
            return;
        }
        this.ShowIslandLoadingIndicator(false);
        this.OnMoveToIsland(this.moveToIslandId, moveToIslandInstant);
        this.moveToIslandId = -1;
        this.moveToIslandInstant = false;
        IslandCollection.Instance.UnloadAllFarIslands();

        IslandCollection.Instance.onIslandLoadReady -= onMoveIslandLoadReady;
        this.isSwipeLoadActive = false;
    }

    private void OnMoveToIsland(int islandIdx, bool instant)
    {
        IslandCollection.Instance.GoToIsland(islandIdx, instant);
        startMoveToIsland = true;
        SetCurrentIslandData(islandIdx);
    }

    public void SetCurrentIslandData(int islandIdx)
    {
        var shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        {
            shopForm.SetCurrentIslandId(islandIdx);
        }
    }

    /// <summary>
    /// Set when a move to an island starts; while true, vertical swipes and the right swipe to the
    /// roulette are ignored until moveToIslandUpdate sees the arrival.
    /// </summary>
    private bool startMoveToIsland;

    /// <summary>
    /// Once the camera is on the current island, no scene-form change is pending and the settings
    /// form is idle, it shows the shop's avatar and repair buttons. It also shows delayed
    /// congratulations, checks buildings and ends the wait. settingsForm is used without a null
    /// check.
    /// </summary>
    private void moveToIslandUpdate()
    {
        if (startMoveToIsland)
        {
            int islandIdx = IslandCollection.Instance.GetCurrentIslandIndex();
            if (IslandCollection.Instance.IsOnIsland(islandIdx) && !IsSceneFormsAnimationInited &&
                (settingsForm.IsInAnimation == false))
            {
                ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
                if (shopForm != null)
                {
                    shopForm.TryShowAvatar();
                    shopForm.TryShowRepairButtons();
                    this.islandBuildingManager.ShowDelayedNewIslandCongratulations();
                    shopForm.CheckBuildings();
                }

                startMoveToIsland = false;
            }
            
        }
    }
    #endregion
    #region ShopLocationCheck
    public void PlayShopAnim(bool isShowAnim)
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        { 
            shopForm.PlayShopAnim(isShowAnim);
        }
    }
    #endregion

    public void MainEnemyDragonAttack(int building, int islandId)
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        {
            shopForm.MainEnemyDragonAttack(building, islandId);
        }
    }

    public void ThrowRouletteShield(Transform throwPointTransform, DefendType rouletteShieldType)
    {
        InfoPanelForm infoForm = this.Get(FormType.InfoPanelForm) as InfoPanelForm;
        if (infoForm != null)
        {
            infoForm.ThrowRouletteShield(throwPointTransform, rouletteShieldType);
        }
    }

    public void EvilDragonThrowItem(Transform throwItemTransform)
    {
        InfoPanelForm infoForm = this.Get(FormType.InfoPanelForm) as InfoPanelForm;
        if (infoForm != null)
        {
            infoForm.EvilDragonThrow(throwItemTransform);
        }
    }

    public void OnAbilityButtonClick(int abilityId)
    {
        if (rouletteForm != null)
        {
            rouletteForm.OnAbilityButtonClick(abilityId);
        }
    }

    /// <summary>
    /// Always true after the tutorial. Before that, since &amp;&amp; binds tighter than ||, the
    /// button is usable in states up to ShowRotateBarAfterMoveHand except the two waiting states,
    /// or in GerbShowedInIsland.
    /// </summary>
    public bool canUseRouletteBtn
    {
        get
        {
            if (this.isTutorialComplete)
            {
                return true;
            }

            TutorialState currentTutorialState = this.tutorialManager.GetCurrentState();

            return currentTutorialState != TutorialState.ShowLineToChangePage &&
                currentTutorialState != TutorialState.HandOnWaitClick &&
                currentTutorialState <= TutorialState.ShowRotateBarAfterMoveHand ||
                currentTutorialState == TutorialState.GerbShowedInIsland;
        }
    }

    /// <summary>
    /// True only in the two shop tutorial states; it does not check whether the tutorial is
    /// complete.
    /// </summary>
    public bool canOpenShop
    {
        get
        {
            return tutorialManager.GetCurrentState() == TutorialState.OpenShopState || tutorialManager.GetCurrentState() == TutorialState.PayItemInShop;
        }
    }

    /// <summary>
    /// False during the six listed advanced tutorial steps, true in every other state.
    /// </summary>
    public bool canCloseDragonMessage
    {
        get
        {
            return tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.ThirdEggHideMsg &&
            tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.ThirdEggSecondMsg &&
            tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.ThirdEggHideSecond &&
            tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.ThirdEggThirdMsg &&
            tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.DailySecondClick &&
            tutorialManager.LastAdvTutorialState != AdvancedTutorialStates.DailySecondWait;
        }
    }
    
    #region adv tutorials
    /// <summary>
    /// This region forwards advanced tutorial queries and events to the tutorial manager and adds
    /// no logic of its own.
    /// </summary>
    public void CallTutorialAdvancedEventState(AdvancedTutorialStates advState, bool checkMemory = false)
    {
        this.tutorialManager.CallAdvancedEventState(advState, checkMemory);
    }

    public void SetCustomStriongParam(string value)
    {
        this.tutorialManager.CustomStringParam = value;
    }

    public bool CanCloseAdvEvent(AdvancedTutorialStates advState = AdvancedTutorialStates.None) 
    { 
        return this.tutorialManager.CanCloseAdvEvent(advState);
    }

    public bool CanDailyBonusClick() { return this.tutorialManager.CanDailyBonusClick(); }

    public bool isAdvTutorialActive { get { return this.tutorialManager.IsAdvTutorialActive; } }

    public bool CanUseInWeb(SceneSelectorForm.SceneSelectorType type)
    {
        return this.tutorialManager.CanUseInWeb(type);
    }

    public bool isPreparingPve { get { return this.tutorialManager.IsPreparingPve; } }
    public bool IsBuildTask { get { return this.tutorialManager.IsBuildTask; } }

    public bool CheckBuy(BuildingType bType)
    {
        return this.tutorialManager.CheckBuy(bType);
    }

    public bool CheckBuyTutorialBuilding(BuildingType buildingType)
    {
        return this.tutorialManager.CheckBuildingTypeInTutorial(buildingType);
    }

    public bool CanAdvUseBtn { get { return this.tutorialManager.CanAdvUseBtn(); } }

    public bool IsEventForThreeEgg { get { return this.tutorialManager.IsEventForThreeEgg(); } }

    public void ResetAdvencedStates()
    {
        this.tutorialManager.ResetAdvencedStates();
    }

    public bool CanCloseShop()
    {
        return this.tutorialManager.CanClickShopAdv();
    }

    public bool CanClickPveDragon()
    {
        return this.tutorialManager.LastAdvTutorialState == AdvancedTutorialStates.PveEventShowHandOnBtn;
    }

    public bool CanClickPveFriends()
    {
        return this.tutorialManager.LastAdvTutorialState == AdvancedTutorialStates.PveEventShowHandBtnFriendOne;
    }

    public bool IsTimeToBuildTutorial { get { return this.tutorialManager.IsTimeToBuildTutorial; } }
    public bool isCanUseChangeMap { get { return this.tutorialManager.isCanUseChangeMap; } }

    /// <summary>
    /// Replaces the lookup GetShieldSprite reads.
    /// </summary>
    public void SetDictShieldSprites(Dictionary<string, UnityEngine.Sprite> dict)
    {
        shieldSprites = dict;
    }

    /// <summary>
    /// Forms the name shield_ plus the index, so 2 looks up shield_2; unknown names give null.
    /// </summary>
    public UnityEngine.Sprite GetShieldSprite(int idx)
    {
        return GetShieldSprite("shield_" + idx.ToString());
    }

    public UnityEngine.Sprite GetShieldSprite(string name)
    {
        UnityEngine.Sprite sprite = null;

        if (shieldSprites.ContainsKey(name))
            sprite = shieldSprites[name];

        return sprite;
    }

    private Material shieldMaterial;
    public void SetShieldMaterial(Material mat)
    {
        shieldMaterial = mat;
    }

    public Material GetShieldMaterial()
    {
        return shieldMaterial;
    }

    public void SendEventToAnalytics(int count)
    {
        this.tutorialManager.SendEventToAnalytics(count);
    }
    #endregion

    internal void SetConflictInfo(string name, int medals)
    {
        loadingScreen.SetConflictFormInfo(name, medals);
    }

    /// <summary>
    /// Video ads are on when the config says so; IsActiveSpinVideoAds reports false in every case.
    /// </summary>
    internal bool IsActiveVideoAds()
    {
        return config.AdvertActive;
    }

    internal bool IsActiveSpinVideoAds()
    {
        return false;
    }

    public void SetEnemyIslandLoadReady()
    {
        if (rouletteForm != null)
        {
            rouletteForm.SetEnemyIslandLoadReady();
        }
    }

    public void ShakeRoulette()
    {
        if (rouletteForm != null)
        {
            rouletteForm.PlayShakeAnimation();
        }
    }

    /// <summary>
    /// Shows the attack notification only when show is true and the scene selector says one is
    /// needed.
    /// </summary>
    public void ShowAttackNotification(bool show = true)
    {
        SceneSelectorForm sceneSelectorForm = this.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
        if (sceneSelectorForm != null && show)
        {
            if (sceneSelectorForm.NeedShowAttackNotification())
            {
                sceneSelectorForm.ShowAttackNotification();
            }
        }
    }

    /// <summary>
    /// Refreshes shields on the cached info panel, with or without animation; before ShowLobbyForms
    /// caches the panel it does nothing.
    /// </summary>
    public void UpdateShields(bool animated)
    {
        if (infoPanelForm != null)
        {
            if (animated)
            {
                infoPanelForm.SetShieldsAnimated();
            }
            else
            {
                infoPanelForm.SetShield();
            }

        }
    }

    public void ActivateSceneSelectorForm(bool enable)
    {
        if (sceneSelectorForm != null)
        {
            if (enable)
            {
                sceneSelectorForm.Show();
            }
            else
            {
                sceneSelectorForm.Hide();
            }
        }
    }

    #region Autospin
    public void StopAutoSpin()
    {
        if (rouletteForm != null)
        {
            rouletteForm.StopAutoSpin();
        }
    }

    /// <summary>
    /// Enabling autospin also dismisses the roulette's autospin message.
    /// </summary>
    public void EnableAutoSpin(bool isEnable)
    {
        if (rouletteForm != null)
        {
            rouletteForm.EnableAutoSpin(isEnable);
            if (isEnable)
            {
                rouletteForm.AutoSpinMessageDisable();
            }
        }
    }

    public void EnableAutoSpinEndClicker(bool isEnable)
    {
        SceneSelectorForm sceneSelectorForm = this.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
        if (sceneSelectorForm != null)
        {
            sceneSelectorForm.EnableAutoSpinEndClicker(isEnable);
        }
    }
    #endregion

    #region Fx
    public void SetDragonColor(FxBehaviour fxBeh, DragonColorType colorType)
    {
        this.fxManager.SetDragonColor(colorType, fxBeh);
    }

    /// <summary>
    /// Uses the colour last stored by the setDragonColor command.
    /// </summary>
    public void SetDragonColor(FxBehaviour fxBeh)
    {
        this.fxManager.SetDragonColor(this.DragonColor, fxBeh);
    }

    public FxBehaviour CreateEffect(string name, Vector3 pos)
    {
        if (fxManager != null)
        {
            return this.fxManager.CreateEffect(name, pos);
        }

        return null;
    }

    public FxBehaviour CreateUIEffect(string name, Transform parentTransform)
    {
        if (fxManager != null)
        {
            return this.fxManager.CreateUIEffect(name, parentTransform);
        }

        return null;
    }

    public DragonColorDescription GetDragonColorByType(DragonColorType colorType)
    {
        return this.fxManager.GetDragonColorByType(colorType);
    }
    #endregion

    /// <summary>
    /// Returns Vector3.zero when the form is not registered.
    /// </summary>
    public Vector3 GetFormControlPosition(FormType formType, string controlName)
    {
        Vector3 controlPos = Vector3.zero;
        GuiForm form = this.Get(formType);
        if (form != null)
        {
            controlPos = form.GetFormControlPosition(controlName);
        }

        return controlPos;
    }

    #region Indicator
    public void ShowIslandLoadingIndicator(bool enableIndicator)
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        {
            shopForm.ShowIslandLoadingIndicator(enableIndicator);
        }
    }
    #endregion

    public void ShowBonusSpinsMessage()
    {
        ShopForm shopForm = this.Get(FormType.ShopForm) as ShopForm;
        if (shopForm != null)
        {
            shopForm.ShowBonusSpinsMessage();
        }
    }

    #region Specials
    public bool IsTrickAbilityActive()
    {
        SceneSelectorForm form = this.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
        if (form != null)
        {
            return form.IsTrickAbilityActive();
        }

        return false;
    }

    public void SetTrickAbilityActive(bool active)
    {
        SceneSelectorForm form = this.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
        if (form != null)
        {
            form.SetTrickAbilityActive(active);
        }
    }

    public void UseAbilityEffect(bool active)
    {
        if (rouletteForm != null)
        {
            rouletteForm.UseAbiityEffect = active;
        }
    }

    /// <summary>
    /// True when any ability has a level above 0; a null or empty list gives false.
    /// </summary>
    public bool IsDragonAlreadyLearnAbility()
    {
        bool isDragonAlreadyLearnAbility = false;
        List<Dragon.AbilityData> abilitiesList = DragonsManager.Instance.AbilitiesList;
        if (abilitiesList != null && abilitiesList.Count > 0)
        {
            for (int i = 0; i < abilitiesList.Count; i++)
            {
                if (abilitiesList[i].Level > 0)
                {
                    isDragonAlreadyLearnAbility = true;
                    break;
                }
            }
        }

        return isDragonAlreadyLearnAbility;
    }

    #endregion

    #region Islands

    public bool NeedShowMoveIslandTutorial = false;

    private bool islandRewardSpinActive = false;
    /// <summary>
    /// SwipeUpdate ignores input while this is true.
    /// </summary>
    public bool IslandRewardSpinActive
    {
        get
        {
            return islandRewardSpinActive;
        }
        set
        {
            islandRewardSpinActive = value;
        }
    }

    /// <summary>
    /// Marks the move-island tutorial as needed, blocks swipes through IslandRewardSpinActive, and
    /// shows the reward form when it exists.
    /// </summary>
    public void ShowIslandRewardForm()
    {
        this.NeedShowMoveIslandTutorial = true;
        this.IslandRewardSpinActive = true;
        GuiForm guiForm = this.Get(FormType.IslandRewardForm);
        if (guiForm != null)
        {
            guiForm.Show();
        }
    }
    #endregion

    #region Tournaments
    public bool IsTournamentFormOpen()
    {
        TournamentsForm tournamentsForm = this.Get(FormType.TournamentsForm) as TournamentsForm;
        if (tournamentsForm != null)
        {
            return tournamentsForm.IsFormOpen();
        }

        return false;
    }
    #endregion
    /// <summary>
    /// Returns the camera to the roulette first, because MoveToScene still needs the tutorial
    /// manager that is cleared below. It then disposes every form, drops its references, disposes
    /// the effects and sound managers, removes the settings listeners and clears all caches.
    /// </summary>
    public override void Dispose()
    {
        MoveToScene(CameraPositions.Roulette);

        var itr = forms.GetEnumerator();
        while (itr.MoveNext())
        {
            var guiForm = itr.Current;
            guiForm.Value.Dispose();
        }
        forms.Clear();

        tutorialManager = null;
        islandBuildingManager = null;
        sceneSelectorForm = null;
        infoPanelForm = null;
        settingsForm = null;
        messageBox = null;
        messageBoxSmall = null;

        openedForms.Clear();

        resourceManager = null;
        fxManager.Dispose();
        fxManager = null;
        soundManager.Dispose();
        soundManager = null;
        localizationManager = null;
        loadingScreen = null;
        islandBuildingManager = null;
        tutorialManager = null;

        this.SettingsFormController.RemoveAllListaners();
        this.SettingsFormController = null;

        SmallRankIcons.Clear();
        scenes.Clear();
        frames.Clear();
        factory.Clear();

        spriteItems.Clear();
        shopItems.Clear();
        waitIslandSpritesHandlers.Clear();
        spriteMaterials.Clear();
        shieldSprites.Clear();
    }

    /// <summary>
    /// Logs when the garbage collector finalises the manager.
    /// </summary>
    ~FormManager()
    {
        ILogger.Instance.Send("~FormManager");
    }

    #region Stars
    /// <summary>
    /// Restores a forced fullscreen once, on the first gain of focus, and passes the focus change
    /// to the current top form; an empty stack ends it early.
    /// </summary>
    public override void OnFocus(bool focus)
    {
        if (this.forceFullScreen && focus)
        {
            this.forceFullScreen = false;
            this.FullScreenOn();
        }

        if (this.openedForms.Count == 0)
        {
            return;
        }
        FormType currentFormType = this.openedForms.Peek();
        GuiForm form = this.Get(currentFormType);
        if (form != null)
        {
            form.OnFocus(focus);
        }
    }
    #endregion

    public delegate void RankReceivedHandler();
}
