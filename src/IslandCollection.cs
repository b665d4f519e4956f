/*
 * Builds and tracks the 3D islands of a lobby scene: Init finds the holder transforms under named
 * roots, empties them, registers the "islands" server handler and starts loading the building
 * mesh-position XML. OnGetIsland stores IslandData per island and requests bundles for islands
 * near the last available one. Finished bundles reach InitIsland, which instantiates the prefab,
 * passes sprites and a material to FormManager, parents the island by type and plays an intro
 * move-and-scale effect. Bonus and PvP islands follow a separate path by prefab name. GoToIsland
 * drives the main Animator, and the check methods read building levels across all island data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Xml;

internal class IslandCollection
{
    /// <summary>
    /// Names of direct children of the lobby root that Init looks up; each root holds numbered
    /// holders named "island_N".
    /// </summary>
    private const string MAIN_ROOT = "main_root";
    private const string ATTACK_ROOT = "attack_root";
    private const string STEAL_ROOT = "steal_root";
    private const string BONUS_ROOT = "prize_root";
    private const string PVP_ISLAND_ROOT = "coliseum_root";

    /// <summary>
    /// ISLAND_NAME is used three ways: as the holder prefix, as the prefab-name prefix inside a
    /// bundle, and as the element name in the mesh XML. Children named clouds_back survive Init and
    /// are switched on and off as the cloud backdrop.
    /// </summary>
    private const string ISLAND_NAME = "island";
    private const string CLOUDS_BACK_NAME = "clouds_back";

    /// <summary>
    /// Children of a steal holder with these names are kept by Init and gathered into the matching
    /// lists; every other child of a steal holder is destroyed.
    /// </summary>
    private const string STEAL_BUTTON_HOLDER_NAME = "steal_button_holder";
    private const string STEAL_COUNT_HOLDER_NAME = "steal_count_holder";
    private const string STEAL_AVATAR_HOLDER_NAME = "steal_avatar_holder";

    /// <summary>
    /// Init probes holders island_0 to island_20. haveAllBaseIslands compares LastIslandId with 19,
    /// which is MAIN_ISLAND_MAX_COUNT - 2.
    /// </summary>
    public const int MAIN_ISLAND_MAX_COUNT = 21;
    public const int SUPER_ISLAND_INDEX = MAIN_ISLAND_MAX_COUNT - 1;
    private const int STEAL_ISLAND_MAX_COUNT = 3;

    private const int ISLAND_POOL_SIZE = 3;
    private const int LVL_TO_CHECK = 5;

    /// <summary>
    /// While set, the next island whose type equals DisableLoadedIslandType that InitIsland builds
    /// is deactivated, kept in disabledIsland, and the flag is reset.
    /// </summary>
    public bool IsDisableLoadedIsland = false;
    private GameObject disabledIsland;

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    public FxManager fxManager;

    public static IslandCollection Instance;

    /// <summary>
    /// Main islands are keyed by island id; steal islands are keyed by steal slot index, taken from
    /// data.CustomData. IsIslandLoaded checks only the main dictionary.
    /// </summary>
    private Dictionary<int, Island> mainIslandsList = new Dictionary<int, Island>();
    private Dictionary<int, Island> stealIslandsList = new Dictionary<int, Island>();
    private Island attackIsland;
    private DailyBonusIsland dailyBonusIsland;
    private PVPIsland pvpIsland;

    /// <summary>
    /// Keyed by island id. The prize checks index this dictionary from 0 to Count-1 and treat the
    /// entry at Count-1 as the super island, so they need keys that run without gaps from 0.
    /// </summary>
    public Dictionary<int, IslandData> islandDataList = new Dictionary<int, IslandData>();
    /// <summary>
    /// Maps island id to a position per building type, read from the mesh XML. GetMeshPosition
    /// consults it only for broken buildings.
    /// </summary>
    private Dictionary<int, Dictionary<BuildingType, Vector2>> IslandsMeshPositions = new Dictionary<int, Dictionary<BuildingType, Vector2>>();

    /// <summary>
    /// OnIslandDeferredLoadReady fills both lists together, so index i in each refers to the same
    /// load. InstantiateDeferredIslands consumes both lists and then clears them.
    /// </summary>
    private List<AssetBundleResource> deferredIslandList = new List<AssetBundleResource>();
    private List<IslandData> deferredIslandDataList = new List<IslandData>();

    /// <summary>
    /// Holders are added only when found, and InitIsland indexes this list by island id, so the ids
    /// line up only when every island_N holder exists.
    /// </summary>
    public List<Transform> mainHolderList = new List<Transform>(MAIN_ISLAND_MAX_COUNT);
    public List<Transform> stealHolderList = new List<Transform>(STEAL_ISLAND_MAX_COUNT);
    public List<Transform> stealButtonHolderList = new List<Transform>(STEAL_ISLAND_MAX_COUNT);
    public List<Transform> stealCountHolderList = new List<Transform>(STEAL_ISLAND_MAX_COUNT);
    public List<Transform> stealAvatarHolderList = new List<Transform>(STEAL_ISLAND_MAX_COUNT);

    private Transform attackHolder;
    private Transform dailyBonusHolder;
    private Transform pvpIslandHolder;
    
    /// <summary>
    /// One backdrop per main holder that has clouds_back, indexed by island id like mainHolderList.
    /// The attack root and the steal root each share a single backdrop.
    /// </summary>
    public List<GameObject> mainClouds = new List<GameObject>();
    public GameObject attackClouds;
    public GameObject stealClouds;

    private Animator mainRootAnimator;
    private Animator stealRootAnimator;

    /// <summary>
    /// Last trigger sent to mainRootAnimator. IsOnIsland compares the current animator state with
    /// this name to tell when a transition has played through.
    /// </summary>
    private string animatorTriggerName = string.Empty;

    /// <summary>
    /// Set by GoToIsland. It is also the centre of the keep-window in UnloadAllFarIslands and of
    /// the visibility limit in updateClouds.
    /// </summary>
    private int currentIslandIdx;

    /// <summary>
    /// Stays -1 until the first "islands" message. OnGetIsland then sets it to LastIslandId on the
    /// first message and to LastIslandId - 1 on every later message.
    /// </summary>
    public int LastAvailableIslandId = -1;
    public IslandType DisableLoadedIslandType = IslandType.None;
    /// <summary>
    /// Set when InitIsland starts an intro scale and cleared by OnIslandLoadScaleReady. IsOnIsland
    /// reports false while it is set.
    /// </summary>
    private bool isScaleAnimActive;
    public bool bFirstShow = false;

    public int CurrentIslandId { get; set; }
    public int LastIslandId { get; set; }
    public Transform StealRoot { get; private set; }

    /// <summary>
    /// Both events pass the finished load's IslandData or UniqueIslandData as the sender, not this
    /// collection.
    /// </summary>
    public event EventHandler onIslandLoadReady;
    public event EventHandler onUniqueIslandLoadReady;

    /// <summary>
    /// Only stores the loaders. Init must run with the lobby root before islands can be placed,
    /// since the holder lists start empty.
    /// </summary>
    public IslandCollection(IResourceManager resourceManager, IPathBuilder pathBuilder)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
    }

    /// <summary>
    /// The main, attack and steal roots must exist under lobbyRoot, because their children are read
    /// directly. The prize and PvP roots are optional and leave their holders null when absent.
    /// </summary>
    public void Init(GameObject lobbyRoot)
    {
        ClientTransportManager.Instance.Transport.AddCallback("islands", new CommandHandler(OnGetIsland));

        Transform mainRoot = lobbyRoot.transform.FindChild(MAIN_ROOT);
        Transform attackRoot = lobbyRoot.transform.FindChild(ATTACK_ROOT);
        StealRoot = lobbyRoot.transform.FindChild(STEAL_ROOT);
        Transform prizeRoot = lobbyRoot.transform.FindChild(BONUS_ROOT);
        Transform pvpRoot = lobbyRoot.transform.FindChild(PVP_ISLAND_ROOT);

        if (mainRoot != null)
        {
            mainRootAnimator = mainRoot.GetComponent<Animator>();
        }

        if (StealRoot != null)
        {
            stealRootAnimator = StealRoot.GetComponent<Animator>();
        }

        for (int i = 0; i < MAIN_ISLAND_MAX_COUNT; ++i)
        {
            Transform holder = mainRoot.FindChild(ISLAND_NAME + "_" + i);
            if (holder != null)
            {
                mainHolderList.Add(holder);
                // Walks from the last child down so that destroying a child does not shift the
                // indices still to be visited. Everything except clouds_back is removed at once,
                // so the holder is empty for the island that loads later.
                for (int j = holder.childCount - 1; j >= 0; --j)
                {
                    Transform child = holder.GetChild(j);
                    if(child.name == CLOUDS_BACK_NAME)
                    {
                        continue;
                    }

                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }

                // Clouds stay hidden until InitIsland places an island in this holder.
                Transform clouds = Utils3D.FindTransformByName(holder, CLOUDS_BACK_NAME);
                if (clouds != null)
                {
                    mainClouds.Add(clouds.gameObject);
                    clouds.gameObject.SetActive(false);
                }
            }
        }

        // The attack root has a single holder, island_0. Its children are not cleared here;
        // Dispose clears them.
        attackHolder = attackRoot.FindChild(ISLAND_NAME + "_" + 0);
        Transform atClouds = Utils3D.FindTransformByName(attackRoot, CLOUDS_BACK_NAME);
        if (atClouds != null)
        {
            attackClouds = atClouds.gameObject;
            attackClouds.SetActive(false);
        }

        for (int i = 0; i < STEAL_ISLAND_MAX_COUNT; ++i)
        {
            Transform holder = StealRoot.FindChild(ISLAND_NAME + "_" + i);
            if (holder != null)
            {
                // Children are sorted by name into the three steal UI lists. Each list gains one
                // entry for every holder that has such a child, in holder order 0 to 2.
                for (int j = holder.childCount - 1; j >= 0; --j)
                {
                    Transform child = holder.GetChild(j);
                    switch (child.name)
                    {
                        case STEAL_BUTTON_HOLDER_NAME:
                            stealButtonHolderList.Add(child);
                            break;

                        case STEAL_COUNT_HOLDER_NAME:
                            stealCountHolderList.Add(child);
                            break;

                        case STEAL_AVATAR_HOLDER_NAME:
                            stealAvatarHolderList.Add(child);
                            break;

                        default:
                            UnityEngine.Object.DestroyImmediate(child.gameObject);
                            break;
                    }
                }

                stealHolderList.Add(holder);
            }
        }
        // The steal root must contain a clouds_back transform, because its gameObject is read
        // without a check.
        Transform stealClouds = Utils3D.FindTransformByName(StealRoot, CLOUDS_BACK_NAME);
        this.stealClouds = stealClouds.gameObject;
        this.stealClouds.SetActive(false);

        if (prizeRoot != null)
        {
            dailyBonusHolder = prizeRoot.FindChild(ISLAND_NAME + "_" + 0);
        }

        if (pvpRoot != null)
        {
            pvpIslandHolder = pvpRoot.FindChild(ISLAND_NAME + "_" + 0);
        }

        // The config loads asynchronously, so IslandsMeshPositions stays empty until
        // OnIslandMeshConfigReady runs. Until then GetMeshPosition returns (1, 1).
        LoadConfig();
    }

    #region mesh config funcs

    private void LoadConfig()
    {
        IResource res = resourceManager.GetStreamXml(pathBuilder.GetIslandMeshXml());
        res.OnReady += new EventHandler(OnIslandMeshConfigReady);
        res.OnError += new EventHandler(OnIslandMeshConfigError);
        res.Load();
    }

    private void OnIslandMeshConfigReady(object sender, EventArgs e)
    {
        // Each completion handler detaches both events, so every request reports to this object
        // only once.
        IResource res = sender as IResource;
        if (res != null)
        {
            res.OnReady -= OnIslandMeshConfigReady;
            res.OnError -= OnIslandMeshConfigError;

            XmlDocument xml = res.Xml;
            ReadIslandMeshConfig(new XmlNodeCollection(xml["Islands"]));
        }
    }

    /// <summary>
    /// On error nothing is read and the mesh table stays empty for this session.
    /// </summary>
    private void OnIslandMeshConfigError(object sender, EventArgs e)
    {
        IResource res = sender as IResource;
        if (res != null)
        {
            res.OnReady -= OnIslandMeshConfigReady;
            res.OnError -= OnIslandMeshConfigError;
        }
    }

    /// <summary>
    /// Each island element with an id holds children named kingdom, bank, gun or spin that carry x
    /// and y; other names are ignored, and missing coordinates default to -1. For example, an
    /// island element with id 2 holding a bank element with x 0.5 and y 0.25 stores Bank (0.5,
    /// 0.25) under id 2. An island without an id is skipped. A repeated island id, or a repeated
    /// building within one island, makes Dictionary.Add throw.
    /// </summary>
    private void ReadIslandMeshConfig(XmlNodeCollection xml)
    {
        foreach (INameValueCollection node in xml.GetChilds())
        {
            if (node.Name == ISLAND_NAME)
            {
                int id = node.GetInt("id", -1);
                if (id != -1)
                {
                    Dictionary<BuildingType, Vector2> meshInfo = new Dictionary<BuildingType, Vector2>();
                    foreach (INameValueCollection prop in node.GetChilds())
                    {
                        BuildingType type = BuildingType.None;
                        switch (prop.Name)
                        {
                            case "kingdom": type = BuildingType.Kingdom; break;
                            case "bank": type = BuildingType.Bank; break;
                            case "gun": type = BuildingType.Gun; break;
                            case "spin": type = BuildingType.Spin; break;
                        }

                        if (type != BuildingType.None)
                        {
                            float x = prop.GetFloat("x", -1);
                            float y = prop.GetFloat("y", -1);
                            Vector2 meshPos = new Vector2(x, y);
                            meshInfo.Add(type, meshPos);
                        }
                    }

                    IslandsMeshPositions.Add(id, meshInfo);
                }
            }
        }
    }

    #endregion

    #region main island

    /// <summary>
    /// The body carries "count" plus entries keyed "0" to "count-1". Example: if the first message
    /// has count 5, LastIslandId and LastAvailableIslandId are both 4, and the window is 3 to 6, so
    /// islands 3 and 4 load. If the next message has count 6, LastIslandId is 5 and
    /// LastAvailableIslandId is 4, so islands 3 to 5 are in the window and only those not yet
    /// loaded are requested.
    /// </summary>
    public void OnGetIsland(Command cmd)
    {
        Hashtable body = cmd.Body as Hashtable;
        ILogger.Instance.Send(cmd.Json);

        int count = body.TryGet("count", 0);
        LastIslandId = count - 1;
        LastAvailableIslandId = LastAvailableIslandId == -1 ? LastIslandId : LastIslandId - 1;

        for (int i = 0; i < count; ++i)
        {
            Hashtable ht = (Hashtable)body[i.ToString()];
            if (ht == null)
            {
                continue;
            }

            // The stored object for this index is reused and refreshed by Read, so anything
            // already holding it, such as a loaded Island's Data, sees the new values.
            IslandData data;
            if(!islandDataList.TryGetValue(i, out data))
            {
                data = new IslandData();
            }
            
            data.Read(ht);
            data.islandType = IslandType.Main;

            // The entry is stored under data.Id from the message, while the lookup above uses the
            // loop position i.
            islandDataList[data.Id] = data;
            if (i >= LastAvailableIslandId - 1 && i <= LastAvailableIslandId + 2 && false == IsIslandLoaded(i))
            {
                LoadIsland(data);
            }
        }
    }

    /// <summary>
    /// An Attack island ignores islandId. Main and Steal islands are looked up by id or slot and
    /// removed from their dictionary. Any other type finds no list and only logs a warning. Dispose
    /// runs at once, while the GameObject is destroyed after delay seconds. With hideClouds, a Main
    /// island indexes mainClouds by islandId.
    /// </summary>
    public void UnloadIsland(int islandId, IslandType islandType, float delay, bool hideClouds)
    {
        if (islandType == IslandType.Attack)
        {
            attackIsland.Dispose();
            UnityEngine.Object.Destroy(attackIsland.GetRoot().gameObject, delay);
        }
        else
        {
            Island island = null;

            Dictionary<int, Island> islandList = null;
            switch (islandType)
            {
                case IslandType.Main:
                    islandList = mainIslandsList;
                    break;
                case IslandType.Steal:
                    islandList = stealIslandsList;
                    break;
            }

            if (islandList != null)
            {
                islandList.TryGetValue(islandId, out island);
            }

            if (island != null)
            {
                island.Dispose();
                UnityEngine.Object.Destroy(island.GetRoot().gameObject, delay);

                islandList.Remove(islandId);

                ILogger.Instance.Send(string.Format("Island Unloaded Id = {0} Type = {1}", islandId, Enum.GetName(typeof(IslandType), islandType)));
            }
            else
            {
                ILogger.Instance.Send(string.Format("Island Unloaded Failed Id = {0} Type = {1}", islandId, Enum.GetName(typeof(IslandType), islandType)), ErrorLevel.warning);
            }
        }

        if (hideClouds)
        {
            switch (islandType)
            {
                case IslandType.Main:
                    GameObject obj = mainClouds[islandId];
                    obj.SetActive(false);
                    break;
                case IslandType.Steal:
                    stealClouds.SetActive(false);
                    break;
                case IslandType.Attack:
                    attackClouds.SetActive(false);
                    break;
            }
        }
    }

    /// <summary>
    /// Keeps loaded islands from current-1 to current+2, the same window OnGetIsland loads.
    /// Example: with current 6, islands 5 to 8 stay loaded, and loaded islands at 4 and below or 9
    /// and above are unloaded along with their UI sprites. Only ids below islandDataList.Count are
    /// checked. UnloadUnusedAssets then frees the assets those islands no longer reference.
    /// </summary>
    public void UnloadAllFarIslands()
    {
        int currentIslandIdx = GetCurrentIslandIndex();

        for (int i = 0; i < islandDataList.Count; ++i)
        {
            if (IsIslandLoaded(i))
            {
                if (i < currentIslandIdx - 1 || i > currentIslandIdx + 2)
                {
                    UnloadIsland(i, IslandType.Main, 0, true);
                    FormManager.Instance.ClearIslandSprites(i);
                }
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The IslandData travels on the resource as CustomData. OnIslandLoadReady reads it back and
    /// builds the island as soon as the bundle is ready.
    /// </summary>
    public void LoadIsland(IslandData data)
    {
        IResource res = resourceManager.GetAssetBundle(pathBuilder.GetIslandsPath(data.Id));
        res.OnReady += new EventHandler(OnIslandLoadReady);
        res.OnError += new EventHandler(OnIslandLoadError);
        res.CustomData = data;
        res.Load();
    }

    public void LoadIslandDeferred(IslandData data)
    {
        // Data and resource are queued together when each load finishes, so
        // InstantiateDeferredIslands pairs them by index whatever order the requests finish in.
        IResource res = resourceManager.GetAssetBundle(pathBuilder.GetIslandsPath(data.Id));
        res.OnReady += OnIslandDeferredLoadReady;
        res.OnError += OnIslandDeferredLoadError;
        res.CustomData = data;
        res.Load();
    }

    /// <summary>
    /// Takes the island data from r.CustomData, as the immediate load path does.
    /// </summary>
    private void InitIsland(AssetBundleResource r)
    {
        InitIsland(r, null);
    }

    /// <summary>
    /// Returns without building when the bundle or the data is missing. The prefab must be named
    /// island_&lt;id&gt; inside the bundle.
    /// </summary>
    private void InitIsland(AssetBundleResource r, IslandData islandData)
    {
        AssetBundle bundle = r.Bundle;

        if (bundle == null)
        {
            return;
        }

        IslandData data;
        if (islandData == null)
        {
            data = r.CustomData as IslandData;
        }
        else
        {
            data = islandData;
        }

        if (data == null)
        {
            return;
        }

        int islandId = data.Id;

        string islandName = ISLAND_NAME + "_" + islandId;

        GameObject prefab = bundle.LoadAsset<GameObject>(islandName);

        GameObject island = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

        // The material named island_objects_<id> is chosen (the last match wins), and every sprite
        // whose name lacks "broken" goes to FormManager. If the bundle lacks either materials or
        // sprites, only a warning is logged and the island is still built.
        Material[] materials = bundle.LoadAllAssets<Material>();
        Sprite[] sprites = bundle.LoadAllAssets<Sprite>();
        if (materials.Length > 0 && sprites.Length > 0)
        {
            Material material = null;
            List<Sprite> spritesList = new List<Sprite>();

            for (int i = 0; i < materials.Length; ++i)
            {
                if (materials[i] is Material)
                {
                    Material currentObj = materials[i] as Material;

                    if (currentObj.name == "island_objects_" + islandId)
                    {
                        material = currentObj;
                    }
                }
            }

            for (int i = 0; i < sprites.Length; ++i)
            {
                if (sprites[i] is Sprite)
                {
                    Sprite currentObj = sprites[i] as Sprite;
                    if (!currentObj.name.Contains("broken"))
                    {
                        spritesList.Add(currentObj);
                    }
                }
            }

            FormManager.Instance.SetUiIslandElements(islandId, spritesList, material);
        }
        else
        {
            ILogger.Instance.Send(string.Format("Bad assetbundle - {0}: no mat or sprite", islandName), ErrorLevel.warning);
        }

        // A Main island takes its data from islandDataList and its holder by id. Its Add throws if
        // the id is already loaded, which OnGetIsland avoids with IsIslandLoaded. An Attack island
        // replaces the attackIsland reference. A Steal island is placed by its slot in CustomData,
        // and any entry already in that slot is replaced after a warning.
        Island isl = new Island(island.transform, pathBuilder, fxManager);

        IslandType islandType = data.islandType;
        switch (islandType)
        {
            case IslandType.Main:
                isl.Data = islandDataList[islandId];
                island.transform.parent = mainHolderList[islandId];

                mainIslandsList.Add(islandId, isl);
                mainClouds[islandId].SetActive(true);
                break;

            case IslandType.Attack:
                island.transform.parent = attackHolder;
                attackIsland = isl;

                attackClouds.SetActive(true);

                SetIsland(data.Id, IslandType.Attack, data);
                break;

            case IslandType.Steal:
                island.transform.parent = stealHolderList[(int)data.CustomData];
                if (stealIslandsList.ContainsKey((int)data.CustomData))
                {
                    ILogger.Instance.Send(string.Format("Island Was NOT Unloaded before!!! Id = {0} Type = {1}", (int)data.CustomData, Enum.GetName(typeof(IslandType), islandType)), ErrorLevel.warning);
                    stealIslandsList.Remove((int)data.CustomData);
                }

                stealIslandsList.Add((int)data.CustomData, isl);

                stealClouds.SetActive(true);

                SetIsland((int)data.CustomData, IslandType.Steal, data);
                break;
        }

        // The island starts 5 units below its holder at 10% scale. Move receives a target of zero
        // and 1.2. Scale receives the points 1, 1.1, 1 paired with the times 0.8, 0.2, 0.2.
        island.transform.localPosition = Vector3.zero + new Vector3(0, -5, 0);
        island.transform.localRotation = Quaternion.identity;
        island.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        // island_in effect
        GuiControl gui = island.gameObject.GetComponent<GuiControl>();
        if (gui == null)
        {
            gui = island.gameObject.AddComponent<GuiControl>();
        }

        MoveControlEffect moveEffect = island.gameObject.GetComponent<MoveControlEffect>();
        if (moveEffect == null)
        {
            moveEffect = island.gameObject.AddComponent<MoveControlEffect>();
        }


        ScaleControlEffect scaleEffect = island.gameObject.GetComponent<ScaleControlEffect>();
        if (scaleEffect == null)
        {
            scaleEffect = island.gameObject.AddComponent<ScaleControlEffect>();
        }

        moveEffect.Move(Vector3.zero, 1.2f);

        List<Vector3> points = new List<Vector3>();
        points.Add(Vector3.one);
        points.Add(new Vector3(1.1f, 1.1f, 1.1f));
        points.Add(Vector3.one);

        List<float> time = new List<float>();
        time.Add(0.8f);
        time.Add(0.2f);
        time.Add(0.2f);
        // Only this path subscribes. The unique-island path neither sets nor clears
        // isScaleAnimActive.
        scaleEffect.OnScaleFinish += OnIslandLoadScaleReady;
        scaleEffect.Scale(points, time);

        isScaleAnimActive = true;

        // This consumes a pending request from DisableIslandOnLoad or EnableIsland: the island is
        // hidden and kept so that EnableLastLoadedIsland can show it again.
        if (IsDisableLoadedIsland && DisableLoadedIslandType == islandType)
        {
            disabledIsland = island;
            island.SetActive(false);
            IsDisableLoadedIsland = false;
        }
    }

    private void OnIslandLoadScaleReady(object sender, EventArgs e)
    {
        isScaleAnimActive = false;
    }

    /// <summary>
    /// Builds the island right away, then raises onIslandLoadReady with the IslandData as the
    /// sender.
    /// </summary>
    private void OnIslandLoadReady(object sender, EventArgs e)
    {
        AssetBundleResource ab = sender as AssetBundleResource;
        if (ab == null)
        {
            return;
        }

        ab.OnReady -= OnIslandLoadReady;
        ab.OnError -= OnIslandLoadError;

        InitIsland(ab);

        if (onIslandLoadReady != null)
        {
            onIslandLoadReady(ab.CustomData, EventArgs.Empty);
        }
        bFirstShow = true;
    }

    private void OnIslandLoadError(object sender, EventArgs e)
    {
        AssetBundleResource ab = sender as AssetBundleResource;
        if (ab == null)
        {
            return;
        }

        ab.OnReady -= OnIslandLoadReady;
        ab.OnError -= OnIslandLoadError;

        ILogger.Instance.Send("Can't load island: island_" + ab.CustomData.ToString(), ErrorLevel.warning);
    }

    /// <summary>
    /// Queues the bundle and its data without instantiating. onIslandLoadReady still fires now,
    /// before the island exists in the scene.
    /// </summary>
    private void OnIslandDeferredLoadReady(object sender, EventArgs e)
    {
        AssetBundleResource ab = sender as AssetBundleResource;
        if (ab == null)
        {
            return;
        }

        ab.OnReady -= OnIslandDeferredLoadReady;
        ab.OnError -= OnIslandDeferredLoadError;

        deferredIslandList.Add(ab);
        deferredIslandDataList.Add(ab.CustomData as IslandData);

        if (onIslandLoadReady != null)
        {
            onIslandLoadReady(ab.CustomData, EventArgs.Empty);
        }
        bFirstShow = true;
    }

    private void OnIslandDeferredLoadError(object sender, EventArgs e)
    {
        AssetBundleResource ab = sender as AssetBundleResource;
        if (ab == null)
        {
            return;
        }

        ab.OnReady -= OnIslandDeferredLoadReady;
        ab.OnError -= OnIslandDeferredLoadError;

        ILogger.Instance.Send("Can't load island: island_" + ab.CustomData.ToString(), ErrorLevel.warning);
    }

    /// <summary>
    /// Builds the queued islands in arrival order using the paired data, then empties both queues
    /// so no island is built twice.
    /// </summary>
    public void InstantiateDeferredIslands()
    {
        if (deferredIslandList != null)
        {
            for (int i = 0; i < deferredIslandList.Count; ++i)
            {
                InitIsland(deferredIslandList[i], deferredIslandDataList[i]);
            }
            deferredIslandDataList.Clear();
            deferredIslandList.Clear();
        }
    }

    #endregion

    #region unique island

    /// <summary>
    /// The bundle path comes from the name, and the UniqueIslandData carries the name and the type
    /// that InitUniqueIsland uses for placement.
    /// </summary>
    public void LoadUniqueIsland(string name, IslandType islandType)
    {
        UniqueIslandData data = new UniqueIslandData();
        data.name = name;
        data.islandType = islandType;

        IResource res = resourceManager.GetAssetBundle(pathBuilder.GetIslandPath(name));
        res.OnReady += new EventHandler(OnUniqueIslandLoadReady);
        res.OnError += new EventHandler(OnUniqueIslandLoadError);
        res.CustomData = data;
        res.Load();
    }

    private void OnUniqueIslandLoadReady(object sender, EventArgs e)
    {
        AssetBundleResource ab = sender as AssetBundleResource;
        if (ab == null)
        {
            return;
        }

        ab.OnReady -= OnUniqueIslandLoadReady;
        ab.OnError -= OnUniqueIslandLoadError;

        InitUniqueIsland(ab);

        if (onUniqueIslandLoadReady != null)
        {
            onUniqueIslandLoadReady(ab.CustomData, EventArgs.Empty);
        }
        bFirstShow = true;
    }

    private void OnUniqueIslandLoadError(object sender, EventArgs e)
    {
        AssetBundleResource ab = sender as AssetBundleResource;
        if (ab == null)
        {
            return;
        }

        ab.OnReady -= OnUniqueIslandLoadReady;
        ab.OnError -= OnUniqueIslandLoadError;

        ILogger.Instance.Send("Can't load island: island_" + ab.CustomData.ToString(), ErrorLevel.warning);
    }

    /// <summary>
    /// Picks the first GameObject asset whose name equals data.name. Only Bonus and PvP are placed:
    /// the holder's current children, including an earlier unique island, are destroyed immediately
    /// before the new island is parented there. That holder must exist for the type. Any other type
    /// leaves the instance with no holder.
    /// </summary>
    private void InitUniqueIsland(AssetBundleResource r)
    {
        AssetBundle bundle = r.Bundle;

        if (bundle == null)
        {
            return;
        }

        UniqueIslandData data = r.CustomData as UniqueIslandData;

        if (data == null)
        {
            return;
        }

        string islandName = data.name;

        IslandType islandType = data.islandType;

        UnityEngine.Object[] prefabs = bundle.LoadAllAssets();

        if (prefabs != null)
        {
            GameObject prefab = null;

            for (int i = 0; i < prefabs.Length; ++i)
            {
                if (prefabs[i] is GameObject && (prefabs[i] as GameObject).name == islandName && prefab == null)
                {
                    prefab = prefabs[i] as GameObject;
                }
            }

            GameObject island = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

            switch (islandType)
            {
                case IslandType.Bonus:
                    dailyBonusIsland = new DailyBonusIsland(island.transform, pathBuilder, fxManager);

                    for (int j = dailyBonusHolder.childCount - 1; j >= 0; --j)
                    {
                        Transform child = dailyBonusHolder.GetChild(j);
                        UnityEngine.Object.DestroyImmediate(child.gameObject);
                    }

                    island.transform.parent = dailyBonusHolder;
                    break;

                case IslandType.PvP:
                    pvpIsland = new PVPIsland(island.transform, pathBuilder, fxManager);

                    for (int j = pvpIslandHolder.childCount - 1; j >= 0; --j)
                    {
                        Transform child = pvpIslandHolder.GetChild(j);
                        UnityEngine.Object.DestroyImmediate(child.gameObject);
                    }

                    island.transform.parent = pvpIslandHolder;
                    break;
            }

            island.transform.localPosition = Vector3.zero + new Vector3(0, -5, 0);
            island.transform.localRotation = Quaternion.identity;
            island.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

            // island_in effect
            GuiControl gui = island.gameObject.GetComponent<GuiControl>();
            if (gui == null)
            {
                gui = island.gameObject.AddComponent<GuiControl>();
            }

            MoveControlEffect moveEffect = island.gameObject.GetComponent<MoveControlEffect>();
            if (moveEffect == null)
            {
                moveEffect = island.gameObject.AddComponent<MoveControlEffect>();
            }


            ScaleControlEffect scaleEffect = island.gameObject.GetComponent<ScaleControlEffect>();
            if (scaleEffect == null)
            {
                scaleEffect = island.gameObject.AddComponent<ScaleControlEffect>();
            }

            moveEffect.Move(Vector3.zero, 1.2f);

            List<Vector3> points = new List<Vector3>();
            points.Add(Vector3.one);
            points.Add(new Vector3(1.1f, 1.1f, 1.1f));
            points.Add(Vector3.one);

            List<float> time = new List<float>();
            time.Add(0.8f);
            time.Add(0.2f);
            time.Add(0.2f);
            scaleEffect.Scale(points, time);
        }
    }

    #endregion

    /// <summary>
    /// Does nothing when no island is loaded for this id and type. Attack ignores the id.
    /// </summary>
    public void SetIsland(int islandId, IslandType islandType, IslandData data)
    {
        Island island = null;
        switch (islandType)
        {
            case IslandType.Main:
                if (mainIslandsList.ContainsKey(islandId))
                {
                    island = mainIslandsList[islandId];
                }
                break;

            case IslandType.Attack:
                island = attackIsland;
                break;

            case IslandType.Steal:
                if (stealIslandsList.ContainsKey(islandId))
                {
                    island = stealIslandsList[islandId];
                }
                break;
        }

        if (island != null)
        {
            island.Data = data;
        }
    }

    /// <summary>
    /// Returns null for an unloaded id or for Bonus and PvP, which have their own getters. Attack
    /// ignores the id.
    /// </summary>
    public Island GetIsland(int islandId, IslandType islandType)
    {
        switch (islandType)
        {
            case IslandType.Main:
                if (mainIslandsList.ContainsKey(islandId))
                {
                    return mainIslandsList[islandId];
                }
                break;

            case IslandType.Attack:
                return attackIsland;

            case IslandType.Steal:
                if (stealIslandsList.ContainsKey(islandId))
                {
                    return stealIslandsList[islandId];
                }
                break;
        }

        return null;
    }

    public DailyBonusIsland GetDailyBonusIsland()
    {
        return dailyBonusIsland;
    }

    public PVPIsland GetPVPIsland()
    {
        return pvpIsland;
    }

    #region controls funcs

    /// <summary>
    /// An instant move fires "default_N"; otherwise it fires "from_A_to_B", for example
    /// "from_2_to_3" when moving from 2 to 3. Those triggers must exist in the controller.
    /// currentIslandIdx updates even when there is no animator.
    /// </summary>
    public void GoToIsland(int islandIndex, bool instant)
    {
        if (mainRootAnimator != null)
        {
            if (instant)
            {
                animatorTriggerName = "default_" + islandIndex;
            }
            else
            {
                animatorTriggerName = string.Format("from_{0}_to_{1}", currentIslandIdx, islandIndex);
            }

            mainRootAnimator.SetTrigger(animatorTriggerName);
            mainRootAnimator.speed = 1.5f;
            FormManager.Instance.PlaySound("move_to_island");
        }

        currentIslandIdx = islandIndex;

        updateClouds();
    }

    /// <summary>
    /// Shows loaded main islands, and their clouds, up to current+2 and hides those further on.
    /// Example: with current 3, ids 0 to 5 are shown and 6 and up are hidden.
    /// </summary>
    private void updateClouds()
    {
        foreach (var item in mainIslandsList)
        {
            bool active = (item.Key <= currentIslandIdx + 2);
            item.Value.Root.gameObject.SetActive(active);
            mainClouds[item.Key].SetActive(active);
        }
    }

    /// <summary>
    /// Requires islandIndex to be loaded and no intro scale to be running. The state checks use
    /// currentIslandIdx, not the argument: it passes either in a state named "default" plus that
    /// index, or in the last triggered state once normalizedTime reaches 1.
    /// </summary>
    public bool IsOnIsland(int islandIndex)
    {
        if (mainRootAnimator != null && IsIslandLoaded(islandIndex) && !isScaleAnimActive)
        {
            AnimatorStateInfo info = mainRootAnimator.GetCurrentAnimatorStateInfo(0);
            if (info.IsName(string.Format("default{0}",currentIslandIdx)))
            {
                return true;
            }

            if (info.IsName(animatorTriggerName) && info.normalizedTime >= 1.0f)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region super prize conditions

    /// <summary>
    /// Returns true as soon as any super-island building is below level 5. Otherwise it returns
    /// true only when no building on any island, the super island included, is broken at level 5.
    /// </summary>
    public bool checkAllObjectsInIslands()
    {
        IslandData superIsland = islandDataList[islandDataList.Count - 1];
        BuildingData[] sbuilds = superIsland.GetAllBuildings();

        for (var i = 0; i < sbuilds.Length; i++)
        {
            if (sbuilds[i].level < 5)
            {
                return true;
            }
        }

        bool worked = true;
        for (var i = 0; i < islandDataList.Count; i++)
        {
            superIsland = islandDataList[i];
            sbuilds = superIsland.GetAllBuildings();

            for (var j = 0; j < sbuilds.Length; j++)
            {
                if (sbuilds[j].broken && sbuilds[j].level == 5)
                {
                    worked = false;
                }
            }
        }

        return worked;
    }

    /// <summary>
    /// Every building on the non-super islands must be unbroken and at level 5 or higher. A
    /// super-island building must be unbroken and either at level 0 or at 5 or higher. Example: a
    /// super building at level 3 gives false, while one at level 0 passes.
    /// </summary>
    public bool checkAllIslands()
    {
        for (var i = 0; i < islandDataList.Count - 1; i++)
        {
            IslandData island = islandDataList[i];
            BuildingData[] builds = island.GetAllBuildings();

            for (var j = 0; j < builds.Length; j++)
            {
                if (builds[j].broken || builds[j].level < 5)
                {
                    return false;
                }
            }
        }

        IslandData superIsland = islandDataList[islandDataList.Count - 1];
        BuildingData[] sbuilds = superIsland.GetAllBuildings();

        for (var i = 0; i < sbuilds.Length; i++)
        {
            if (sbuilds[i].broken || (sbuilds[i].level > 0 && sbuilds[i].level < 5))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false if any super-island building is below 5. Otherwise, with testMax true it
    /// returns true only when every other building is at 5 or higher; with testMax false it returns
    /// true only when some other building is below 5.
    /// </summary>
    public bool checkLevelBuildings(bool testMax)
    {
        IslandData superIsland = islandDataList[islandDataList.Count - 1];
        BuildingData[] sbuilds = superIsland.GetAllBuildings();

        for (var i = 0; i < sbuilds.Length; i++)
        {
            if (sbuilds[i].level < 5)
            {
                return false;
            }
        }

        bool worked = testMax;
        for (var i = 0; i < islandDataList.Count - 1; i++)
        {
            superIsland = islandDataList[i];
            sbuilds = superIsland.GetAllBuildings();

            for (var j = 0; j < sbuilds.Length; j++)
            {
                if (sbuilds[j].level < 5)
                {
                    return !testMax;
                }
            }
        }

        return worked;
    }

    #endregion

    /// <summary>
    /// The index of the last stored island, which the prize checks treat as the super island.
    /// </summary>
    public int GetMaxIslandIndex()
    {
        return (islandDataList.Count - 1);
    }

    public int GetCurrentIslandIndex()
    {
        return currentIslandIdx;
    }

    /// <summary>
    /// Configured positions apply only to broken buildings. A building that is not broken, or that
    /// has no entry for its island or type, gets (1, 1).
    /// </summary>
    public Vector2 GetMeshPosition(int islandId, BuildingType type, bool broken)
    {
        Dictionary<BuildingType, Vector2> positions;
        if (broken && IslandsMeshPositions.TryGetValue(islandId, out positions) && positions.ContainsKey(type))
        {
            return positions[type];
        }

        return new Vector2(1, 1);
    }

    /// <summary>
    /// Checks the main island at LastIslandId, which must be loaded, because GetIsland returns null
    /// otherwise.
    /// </summary>
    public bool IsBuildingAvailable(BuildingType type)
    {
        Island isl = GetIsland(LastIslandId, IslandType.Main);
        return isl.HaveBuilding(type) && !isl.IsBroken(type);
    }

    public Animator StealRootAnimator
    {
        get
        {
            return stealRootAnimator;
        }
    }

    /// <summary>
    /// If the island is loaded, its root is shown or hidden now. If not, the request is recorded
    /// for the next load of that type: false hides that island when it arrives, and true clears any
    /// pending hide.
    /// </summary>
    public void EnableIsland(int id, IslandType type, bool active)
    {
        Island island = GetIsland(id, type);
        if (island != null)
        {
            island.GetRoot().gameObject.SetActive(active);
        }
        else
        {
            IsDisableLoadedIsland = !active;
            DisableLoadedIslandType = type;
        }
    }

    /// <summary>
    /// The next island of this type that InitIsland builds will be hidden until
    /// EnableLastLoadedIsland runs.
    /// </summary>
    public void DisableIslandOnLoad(IslandType islandType)
    {
        IsDisableLoadedIsland = true;
        DisableLoadedIslandType = islandType;
    }

    /// <summary>
    /// Shows the island hidden on load, if there is one, and cancels any pending hide request.
    /// </summary>
    public void EnableLastLoadedIsland()
    {
        if (disabledIsland != null)
        {
            disabledIsland.SetActive(true);
        }
        IsDisableLoadedIsland = false;
        DisableLoadedIslandType = IslandType.None;
    }

    /// <summary>
    /// True when the server count is 20, which leaves LastIslandId at 19, one short of the 21
    /// holders.
    /// </summary>
    public bool haveAllBaseIslands
    {
        get
        {
            return (LastIslandId == MAIN_ISLAND_MAX_COUNT - 2);
        }
    }

    /// <summary>
    /// Covers main islands only; steal and attack islands are not tracked here.
    /// </summary>
    public bool IsIslandLoaded(int islandId)
    {
        return mainIslandsList.ContainsKey(islandId);
    }

    /// <summary>
    /// Drops references and clears the dictionaries without destroying the loaded island objects;
    /// only the attack holder's children are destroyed immediately. attackHolder must still be set,
    /// so this runs after Init and once.
    /// </summary>
    public void Dispose()
    {
        onIslandLoadReady = null;
        onUniqueIslandLoadReady = null;

        disabledIsland = null;
        StealRoot = null;

        resourceManager = null;
        pathBuilder = null;

        fxManager = null;
        mainIslandsList.Clear();
        stealIslandsList.Clear();
        attackIsland = null;
        dailyBonusIsland = null;
        pvpIsland = null;

        islandDataList.Clear();
        IslandsMeshPositions.Clear();

        mainHolderList.Clear();
        stealHolderList.Clear();
        stealButtonHolderList.Clear();
        stealCountHolderList.Clear();
        stealAvatarHolderList.Clear();

        dailyBonusHolder = null;
        pvpIslandHolder = null;

        mainClouds.Clear();
        attackClouds = null;
        stealClouds = null;

        mainRootAnimator = null;
        stealRootAnimator = null;

        for (int i = attackHolder.childCount - 1; i >= 0; --i)
        {
            Transform child = attackHolder.GetChild(i);
            UnityEngine.Object.DestroyImmediate(child.gameObject);
        }
        attackHolder = null;
    }

    /// <summary>
    /// Logs a message when the garbage collector finalizes the object.
    /// </summary>
    ~IslandCollection()
    {
        ILogger.Instance.Send("~IslandCollection");
    }
}
