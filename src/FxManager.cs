/*
 * Loads an effects XML config, then a dragon colour XML config, then an asset bundle of effect
 * prefabs. Each step starts only from the previous loader's success callback, so a failure ends
 * the chain. Each configured effect gets a stack of pooled FxBehaviour instances. CreateEffect and
 * CreateUIEffect pop one, play it and track it in usedFxList, and Update pushes finished ones
 * back. Init must run first. isReady turns true, and the FX camera is raised in depth, only once
 * Update sees the wait after bundle instantiation pass.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

class FxManager : IGameManager
{
    private enum FxLoadingState
    {
        WaitLoading,
        Loading,
        Ready,
        Failed,
    }

    /// <summary>
    /// Seconds added to Time.time once bundle instances are created. If instantiation happens at
    /// 12.5 s, the manager becomes ready on the first Update after 13.5 s.
    /// </summary>
    const float INSTANTIATE_WAIT_TIME = 1f;
    /// <summary>
    /// Idle instances are parked at this far-off position, both when created and when returned to
    /// the pool.
    /// </summary>
    private Vector3 HIDE_POSITION = new Vector3(3000, 3000, 0);
    private Camera cameraFX;
    private Transform fxRoot;
    private Transform fxPool;
    private Transform lobbyRoot;
    /// <summary>
    /// Reference yaw in degrees. CreateEffect subtracts the camera parent's yaw from it to
    /// counter-rotate each placed effect.
    /// </summary>
    private float defCameraAngle = 180f;


    /// <summary>
    /// Parsed effect entries keyed by effect name. Instantiation and pooling both require a name to
    /// be present here.
    /// </summary>
    private Dictionary<string, FxDescription> fxDescriptionList = new Dictionary<string,FxDescription>();
    /// <summary>
    /// Prefabs taken from the bundle, for non-scene effects only. CreateEffect and CreateUIEffect
    /// can grow a pool only for names found here.
    /// </summary>
    private Dictionary<string, GameObject> fxList = new Dictionary<string,GameObject>();
    /// <summary>
    /// Instances currently playing. CheckFinishedEffects scans this list on each ready Update and
    /// returns finished ones to their pools.
    /// </summary>
    private List<FxBehaviour> usedFxList = new List<FxBehaviour>();
    /// <summary>
    /// Idle instances per effect name. The named getters below peek at these stacks without
    /// removing the instance.
    /// </summary>
    private Dictionary<string, Stack<FxBehaviour>> fxPoolList = new Dictionary<string,Stack<FxBehaviour>>();


    /// <summary>
    /// Colour sets keyed by the id read from the colour XML. SetDragonColor indexes it directly.
    /// </summary>
    private Dictionary<DragonColorType, DragonColorDescription> dragonColorDescriptionList = new Dictionary<DragonColorType, DragonColorDescription>();
    /// <summary>
    /// Set true only by Update after the instantiate wait. OnReady fires earlier, as soon as the
    /// bundle has been processed.
    /// </summary>
    public bool isReady = false;
    /// <summary>
    /// Armed by InitEffects together with instattiateWaitTime and cleared by Update after the wait,
    /// so that Update branch runs once per bundle load.
    /// </summary>
    private bool instantiateReady = false;
    private float instattiateWaitTime;

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;

    private AppConfig config;
    public event EventHandler OnReady;

    public FxManager(IResourceManager resourceManager, IPathBuilder pathBuilder, ILogger logger, AppConfig config)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.config = config;
    }

    /// <summary>
    /// Stores the three roots, then requires a found FX camera object carrying a Camera. Without
    /// either, it returns before LoadConfig, so nothing loads and isReady stays false. The camera
    /// starts at depth -2 and is raised to 2 only when Update marks the manager ready.
    /// </summary>
    public void Init(Transform fxRoot, Transform fxPool, Transform lobbyRoot)
    {
        this.fxRoot = fxRoot;
        this.fxPool = fxPool;
        this.lobbyRoot = lobbyRoot;

        GameObject camGO = Utils3D.FindFxCamera();

        if (camGO == null)
            return;

        cameraFX = camGO.GetComponent<Camera>();

        if (cameraFX == null)
            return;

        cameraFX.depth = -2;

        LoadConfig();
    }

    private void LoadConfig()
    {
        // First step of the load chain; the success handler of each loader starts the next load.
        IResource loader = resourceManager.GetStreamXml(pathBuilder.GetFxXml());
        loader.OnReady += OnFxConfigReady;
        loader.OnError += OnFxConfigError;
        loader.Load();
    }

    private void OnFxConfigReady(object sender, EventArgs e)
    {
        IResource loader = sender as IResource;

        if (loader != null)
        {
            // Both handlers are detached on success and on error, so each loader reports to this
            // manager only once.
            loader.OnReady -= OnFxConfigReady;
            loader.OnError -= OnFxConfigError;

            XmlDocument xml = loader.Xml;
            // Effect entries must sit under a root element named FxSettings. The colour config is
            // requested only after they have been read.
            ReadFxConfig(new XmlNodeCollection(xml["FxSettings"]));

            LoadDragonColorConfig();
        }
    }

    /// <summary>
    /// Detaches and stops. Neither the colour config nor the bundle is requested, so OnReady is
    /// never raised.
    /// </summary>
    private void OnFxConfigError(object sender, EventArgs e)
    {
        IResource loader = sender as IResource;

        if (loader != null)
        {
            loader.OnReady -= OnFxConfigReady;
            loader.OnError -= OnFxConfigError;
        }
    }

    private void LoadDragonColorConfig()
    {
        IResource loader = resourceManager.GetStreamXml(pathBuilder.GetDragonColorXml());
        loader.OnReady += OnDragonColorConfigReady;
        loader.OnError += OnDragonColorConfigError;
        loader.Load();
    }

    private void OnDragonColorConfigReady(object sender, EventArgs e)
    {
        IResource loader = sender as IResource;

        if (loader != null)
        {
            loader.OnReady -= OnDragonColorConfigReady;
            loader.OnError -= OnDragonColorConfigError;

            XmlDocument xml = loader.Xml;
            // Colour entries must sit under a root element named DragonColorSettings. The bundle
            // is requested only after they are read.
            ReadDragonColorConfig(new XmlNodeCollection(xml["DragonColorSettings"]));

            LoadEffects();
        }
    }

    private void OnDragonColorConfigError(object sender, EventArgs e)
    {
        IResource loader = sender as IResource;

        if (loader != null)
        {
            loader.OnReady -= OnDragonColorConfigReady;
            loader.OnError -= OnDragonColorConfigError;
        }
    }

    /// <summary>
    /// Only children named effect are used. A missing layer falls back to LayerUtils.EFFECTS,
    /// lifeTime defaults to -1 and inScene to false. Dictionary.Add throws on a repeated name, so
    /// the later steps started from this callback would not run.
    /// </summary>
    private void ReadFxConfig(XmlNodeCollection xml)
    {
        foreach (INameValueCollection item in xml.GetChilds())
        {
            if (item.Name == "effect")
            {
                string name = item.GetString("name", string.Empty);
                float lifeTime = item.GetFloat("lifeTime", -1);
                string behaviourName = item.GetString("behaviour", string.Empty);
                string layerName = item.GetString("layer", string.Empty);
                bool inScene = item.GetBool("inScene", false);

                if (string.IsNullOrEmpty(layerName))
                    layerName = LayerUtils.EFFECTS;

                FxDescription desc = new FxDescription(name, lifeTime, behaviourName, layerName, inScene);

                fxDescriptionList.Add(name, desc);
            }
        }
    }

    /// <summary>
    /// Only children named color are used, and a missing id reads as 0. Each colour is a base-16
    /// string parsed by Convert.ToUInt32; for example, "FF336699" becomes 0xFF336699 before
    /// Utils.HexToColor. A missing or empty attribute uses the built-in constant instead. A non-hex
    /// string throws FormatException, and a repeated id throws on Add.
    /// </summary>
    private void ReadDragonColorConfig(XmlNodeCollection xml)
    {
        foreach (INameValueCollection item in xml.GetChilds())
        {
            if (item.Name == "color")
            {
                DragonColorType colorType = (DragonColorType)item.GetInt("id", 0);

                Color baseColor;
                Color addColor;
                Color hornsColor;

                string baseColorStr = item.GetString("baseColor", string.Empty);

                if (!string.IsNullOrEmpty(baseColorStr))
                {
                    uint value = Convert.ToUInt32(baseColorStr, 16);
                    baseColor = Utils.HexToColor(value);
                }
                else
                {
                    uint value = 0xffD2001E;
                    baseColor = Utils.HexToColor(value);
                }

                string addColorStr = item.GetString("addColor", string.Empty);

                if (!string.IsNullOrEmpty(addColorStr))
                {
                    uint value = Convert.ToUInt32(addColorStr, 16);
                    addColor = Utils.HexToColor(value);
                }
                else
                {
                    uint value = 0xffE16100;
                    addColor = Utils.HexToColor(value);
                }

                string hornsColorStr = item.GetString("hornsColor", string.Empty);

                if (!string.IsNullOrEmpty(hornsColorStr))
                {
                    uint value = Convert.ToUInt32(hornsColorStr, 16);
                    hornsColor = Utils.HexToColor(value);               
                }
                else
                {
                    uint value = 0xff432800;
                    hornsColor = Utils.HexToColor(value);
                }
                
                DragonColorDescription desc = new DragonColorDescription(colorType, baseColor, addColor, hornsColor);

                dragonColorDescriptionList.Add(colorType, desc);
            }
        }
    }

    /// <summary>
    /// Requests the effects bundle only while no prefab is registered, so calls after a load that
    /// registered prefabs do nothing.
    /// </summary>
    public void LoadEffects()
    {
        if (fxList.Count == 0)
            LoadEffects("effects");
    }

    private void LoadEffects(string name)
    {
        IResource loader = resourceManager.GetAssetBundle(pathBuilder.GetFxPath(name));
        loader.OnReady += OnEffectsLoadReady;
        loader.OnError += OnEffectsLoadError;
        // The bundle name travels with the loader so the error handler can log which bundle
        // failed.
        loader.CustomData = name;
        loader.Load();
    }

    /// <summary>
    /// Prefabs are instantiated before scene effects are wired. OnReady is raised only after both
    /// steps, though isReady still waits for Update.
    /// </summary>
    private void OnEffectsLoadReady(object sender, EventArgs e)
    {
        AssetBundleResource loader = sender as AssetBundleResource;

        if (loader == null)
            return;

        loader.OnReady -= OnEffectsLoadReady;
        loader.OnError -= OnEffectsLoadError;
        InitEffects(loader);
        InitSceneEffects();

        if (OnReady != null)
            OnReady(this, EventArgs.Empty);
    }

    private void OnEffectsLoadError(object sender, EventArgs e)
    {
        AssetBundleResource loader = sender as AssetBundleResource;

        if (loader == null)
            return;

        loader.OnReady -= OnEffectsLoadReady;
        loader.OnError -= OnEffectsLoadError;
        
        // Only bundle failures are logged; the config error handlers above end the chain without a
        // message.
        if (Logger != null)
            Logger.Send("Can't load " + loader.CustomData.ToString());
    }

    public override void Update()
    {
        // Runs once after the wait. It marks the manager ready, raises the FX camera depth from -2
        // to 2, and deactivates the instances created under fxPool at load.
        if (instantiateReady && Time.time > instattiateWaitTime)
        {
            isReady = true;
            instantiateReady = false;
            cameraFX.depth = 2f;
            DisableAllEffects();
        }

        // Finished effects are reclaimed only after readiness, so effects played before then stay
        // in usedFxList until the first ready Update.
        if (isReady)
        {
            CheckFinishedEffects();
        }
    }

    /// <summary>
    /// Scene effects are found by name under lobbyRoot instead of being taken from the bundle. They
    /// are not put in fxList, so once such a pool is empty CreateEffect returns null for that name.
    /// </summary>
    private void InitSceneEffects()
    {
        foreach (var item in fxDescriptionList)
        {
            if (item.Value.InScene)
            {
                InstattiateEffect(item.Key, null);
            }
        }
    }

    /// <summary>
    /// Scans every bundle asset once. The material named shields and sprites whose names contain
    /// shield_ are handed to FormManager. A GameObject whose name matches a non-scene description
    /// becomes that effect's prefab and gets one pooled instance. A null bundle returns before the
    /// FormManager calls and before the wait is armed, so isReady never turns true.
    /// </summary>
    private void InitEffects(AssetBundleResource r)
    {
        AssetBundle bundle = r.Bundle; 

        if (bundle == null) 
            return;

        Dictionary<string, Sprite> dictShieldSprites = new Dictionary<string, Sprite>();
        Material shieldMaterial = null;

        UnityEngine.Object[] objs = bundle.LoadAllAssets();

        if (objs != null) 
        {
            for (int i = 0; i < objs.Length; i++)
            {
                // Materials fall through to the GameObject cast below, which yields null, so they
                // are skipped there.
                if (objs[i] is Material)
                {
                    Material mat = objs[i] as Material;
                    if (mat.name == "shields")
                    {
                        shieldMaterial = mat;
                    }
                }

                // Работа со спрайтами фигурок
                if (objs[i] is Sprite)
                {
                    Sprite sprite = objs[i] as Sprite;

                    // Contains matches anywhere in the name, so both shield_1 and big_shield_1 are
                    // collected. A repeated sprite name throws on Add.
                    if (sprite.name.Contains("shield_"))
                        dictShieldSprites.Add(sprite.name, sprite);
                   
                    continue;
                }

                GameObject effectGO = objs[i] as GameObject;

                if (effectGO == null)
                    continue;

                string name = effectGO.name;


                if (!fxDescriptionList.ContainsKey(name))
                    continue;

                if (fxDescriptionList[name].InScene)
                    continue;

                fxList.Add(name, effectGO);
                InstattiateEffect(name, effectGO);        
            }

            // Armed even when no asset matched an effect, so readiness depends on the bundle
            // loading, not on its contents.
            instantiateReady = true;
            instattiateWaitTime = Time.time + INSTANTIATE_WAIT_TIME;
        }

        // Runs even when LoadAllAssets returned null, passing an empty dictionary and a null
        // material.
        FormManager.Instance.SetDictShieldSprites(dictShieldSprites);
        FormManager.Instance.SetShieldMaterial(shieldMaterial);
    }

    /// <summary>
    /// Adds one pooled instance for the name. Returns false for an unknown name, a missing scene
    /// object, or a non-scene effect with no prefab. Otherwise returns true, even when no behaviour
    /// was attached.
    /// </summary>
    private bool InstattiateEffect(string name, GameObject effectGO)
    {
        if (!fxDescriptionList.ContainsKey(name))
            return false;

        GameObject go = null;

        if (fxDescriptionList[name].InScene)
        {
            // Scene effects reuse the existing object found under lobbyRoot. It is not moved under
            // fxPool, so DisableAllEffects does not deactivate it.
            Transform sceneTr = Utils3D.FindTransformByName(lobbyRoot, name);
            go = sceneTr != null ? sceneTr.gameObject : null;
            if (go != null)
            {
                Utils3D.SetLayerRecursively(go, LayerMask.NameToLayer(fxDescriptionList[name].LayerName));
            }
            else
                return false;
        }
        else
        {
            if (effectGO == null)
                return false;

            // Bundle effects get a fresh clone, parked under fxPool at HIDE_POSITION until
            // CreateEffect or CreateUIEffect takes it.
            go = Object.Instantiate(effectGO, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.parent = fxPool;
            go.transform.position = HIDE_POSITION;
            Utils3D.SetLayerRecursively(go, LayerMask.NameToLayer(fxDescriptionList[name].LayerName));
        }

        // The behaviour type comes from the behaviour name in the config. Init then receives this
        // effect's description and the logger.
        FxBehaviour fxBeh = GetFxBehavior(fxDescriptionList[name].BehaviourName, go);
        if (fxBeh != null)
        {
            fxBeh.Init(fxDescriptionList[name], Logger);

            // Pools are created on first use. CreateEffect and CreateUIEffect also create empty
            // ones for any name they are asked for.
            if (!fxPoolList.ContainsKey(name))
                fxPoolList[name] = new Stack<FxBehaviour>();

            fxPoolList[name].Push(fxBeh);
        }

        return true;
    }

    public bool IsReady()
    {
        return isReady;
    }

    /// <summary>
    /// Maps the configured behaviour name to an FxBehaviour subclass added to the object. An
    /// unknown or empty name gets the base FxBehaviour.
    /// </summary>
    private FxBehaviour GetFxBehavior(string behaviourName, GameObject effect)
    {
        FxBehaviour fx = null;

        switch (behaviourName)
        {
            case "gerbPref":
                fx = AddComponent<EmblemFxBehaviur>(effect);
                break;
            case "tutorial_line":
                fx = AddComponent<TutorialLineFxBehaviour>(effect);
                break;
            case "builder":
                fx = AddComponent<BuilderFxBehaviour>(effect);
                break;
            case "get_medal":
                fx = AddComponent<GetMedalFxBehaviour>(effect);
                break;
            case "smoke":
                fx = AddComponent<SmokeFxBehaviour>(effect);
                break;
            case "attack_transition":
                fx = AddComponent<AttackFxTransition>(effect);
                break;
            case "attack_transition_back":
                fx = AddComponent<AttackFxTransitionBack>(effect);
                break;
            case "sector_fx":
                fx = AddComponent<RouletteSectorFxBehavior>(effect);
                break;
            case "broken_sector_fx":
                fx = AddComponent<RouletteBrokenSectorFxBehavior>(effect);
                break;

            case "coin_fx":
                fx = AddComponent<CoinsSectorFxBehaviour>(effect);
                break;
            case "spinsBarEdge":
                fx = AddComponent<SpinsBarEdgeFxBehaviour>(effect);
                break;

            case "dragonAttack":
                fx = AddComponent<DragonAttackBehaviour>(effect);
                break;
            case "dragonAttackFireballMain":
                fx = AddComponent<DragonFireballBehaviour>(effect);
                break;		
            case "dragonSteal":
                fx = AddComponent<DragonStealFxBehaviour>(effect);
                break;
            case "dragonRoulette":
                fx = AddComponent<DragonRouletteFxBehaviour>(effect);
                break;
            case "egg":
                fx = AddComponent<EggFxBehaviour>(effect);
                break;

            case "spinBottle":
                fx = AddComponent<SpinBottleFxBehaviour>(effect);
                break;
            case "goldBottle":
                fx = AddComponent<GoldBottleFxBehaviour>(effect);
                break;
            case "flyPrizeBox":
                fx = AddComponent<FlyPrizeBoxeFxBehaviour>(effect);
                break;
            case "pvp_dragon":
                fx = AddComponent<PVPVikingFxBehaviour>(effect);
                break;
            case "pvp_referee":
                fx = AddComponent<PVPRefereeFxBehaviour>(effect);
                break;
            case "EvilDragon_roulette":
                fx = AddComponent<EvilDragonRouletteBehaviour>(effect);
                break;

            case "vikingAttackBehaviour":
                fx = AddComponent<AttackVikingFxBehaviour>(effect);
                break;
            case "dragonColor":
                fx = AddComponent<DragonColorSelectFxBehaviour>(effect);
                break;
            default:
                fx = AddComponent<FxBehaviour>(effect);
                break;
        }

        return fx;
    }

    /// <summary>
    /// Removes an existing component of type T before adding a new one, so repeated instantiation
    /// does not stack a second copy on an object that had one. GetComponent&lt;T&gt; also matches
    /// subclasses, so with T as FxBehaviour a derived behaviour already present is removed too.
    /// </summary>
    private FxBehaviour AddComponent<T>(GameObject effect) where T : FxBehaviour
    {
        T fx = effect.GetComponent<T>();

        if (fx != null)
            GameObject.DestroyImmediate(fx);

        return (FxBehaviour)effect.AddComponent<T>();
    }

    /// <summary>
    /// Pops an idle instance, parents it to fxRoot at pos, counter-rotates it, then activates,
    /// plays and tracks it. With an empty pool, it adds one instance from the prefab in fxList and
    /// retries. Names absent from fxList, including scene effects, yield null.
    /// </summary>
    public FxBehaviour CreateEffect(string name, Vector3 pos)
    {
        if (!fxPoolList.ContainsKey(name))
            fxPoolList[name] = new Stack<FxBehaviour>();

        if (fxPoolList[name].Count > 0)
        {
            FxBehaviour fxBeh = fxPoolList[name].Pop();
            fxBeh.transform.parent = fxRoot;
            fxBeh.transform.localPosition = pos;
            fxBeh.originalParent = fxRoot;

            // Example: a camera parent yaw of 30 gives an angle of 180 - 30 = 150, and the inverse
            // rotation sets the local yaw to -150. The FX camera must have a parent transform.
            Vector3 euler = cameraFX.transform.parent.localRotation.eulerAngles;
            float angle = defCameraAngle - euler.y;
            fxBeh.transform.localRotation = Quaternion.Inverse(Quaternion.Euler(0, angle, 0));
            
            // Pooled instances are inactive after the first ready Update, so they are reactivated
            // before Play.
            if (!fxBeh.gameObject.activeSelf)
                fxBeh.gameObject.SetActive(true);
            
            fxBeh.Play();
            usedFxList.Add(fxBeh);
            return fxBeh;
        }
        else
            if (fxList.ContainsKey(name) && InstattiateEffect(name, fxList[name]))
            return CreateEffect(name, pos);

        return null;
    }

    /// <summary>
    /// Like CreateEffect, but under a caller-supplied root at local z -100, scaled by 150 and moved
    /// to the UI layer, with no counter-rotation.
    /// </summary>
    public FxBehaviour CreateUIEffect(string name, Transform root)
    {
        if (!fxPoolList.ContainsKey(name))
            fxPoolList[name] = new Stack<FxBehaviour>();

        if (fxPoolList[name].Count > 0)
        {
            FxBehaviour fxBeh = fxPoolList[name].Pop();
            fxBeh.transform.parent = root;
            fxBeh.transform.localPosition = new Vector3(0f, 0f, -100f);
            fxBeh.transform.localScale = new Vector3(150f, 150f, 150f);
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer("UI"));

            if (!fxBeh.gameObject.activeSelf)
                fxBeh.gameObject.SetActive(true);

            fxBeh.Play();
            usedFxList.Add(fxBeh);
            return fxBeh;
        }
        else
            if (fxList.ContainsKey(name) && InstattiateEffect(name, fxList[name]))
            return CreateUIEffect(name, root);

        return null;
    }

    /// <summary>
    /// Peek returns the top idle instance and leaves it in the pool, so CreateEffect may hand the
    /// same instance out later. If the stack exists but is empty, Peek throws
    /// InvalidOperationException.
    /// </summary>
    public FxBehaviour GetAttackTransitionFxBehaviour()
    {
        string name = "Transition";

        if (fxPoolList.ContainsKey(name))
        {
            return fxPoolList[name].Peek();
        }
        return null;
    }
    
    public FxBehaviour GetDragonAttackFxBehaviour()
    {
        string name = "DragonViking_ref";

        if (fxPoolList.ContainsKey(name))
        {
            return fxPoolList[name].Peek();
        }

        return null;
    }

    public FxBehaviour GetDragonStealFxBehaviour()
    {
        string name = "DragonViking_steal_ref";

        if (fxPoolList.ContainsKey(name))
        {
            return fxPoolList[name].Peek();
        }

        return null;
    }

    public FxBehaviour GetAttackTransitionBackFxBehaviour()
    {
        string name = "TransitionBack";

        if (fxPoolList.ContainsKey(name))
        {
            return fxPoolList[name].Peek();
        }
        return null;
    }

    public FxBehaviour GetDragonRouletteFxBehaviour()
    {
        string name = "DragonViking_roulette";

        if (fxPoolList.ContainsKey(name))
        {
            return fxPoolList[name].Peek();
        }

        return null;
    }

    public FxBehaviour GetEvilDragonRouletteFxBehaviour()
    {
        string name = "EvilDragon_roulette";

        if (fxPoolList.ContainsKey(name))
        {
            return fxPoolList[name].Peek();
        }

        return null;
    }

    public FxBehaviour GetDragonColorSelectFxBehaviour()
    {
        string name = "DragonColorSelect";

        if (fxPoolList.ContainsKey(name))
        {
            return fxPoolList[name].Peek();
        }

        return null;
    }

    /// <summary>
    /// Writes the three colours of colorType into the _RMask, _GMask and _BMask properties of each
    /// non-null material that has them. A colorType missing from the colour config throws
    /// KeyNotFoundException at the first matching property.
    /// </summary>
    public void SetDragonColor(DragonColorType colorType, FxBehaviour fxBeh)
    {
        if (fxBeh != null)
        {
            for (int i = 0; i < fxBeh.Materials.Length; i++)
            {
                Material m = fxBeh.Materials[i];

                if (m == null)
                    continue;

                if (m.HasProperty("_RMask"))
                    m.SetColor("_RMask", dragonColorDescriptionList[colorType].BaseColor);

                if (m.HasProperty("_GMask"))
                    m.SetColor("_GMask", dragonColorDescriptionList[colorType].AdditionalColor);

                if (m.HasProperty("_BMask"))
                    m.SetColor("_BMask", dragonColorDescriptionList[colorType].HornsColor);
            }
        }
    }

    /// <summary>
    /// Returns null rather than throwing when colorType was not in the colour config.
    /// </summary>
    public DragonColorDescription GetDragonColorByType(DragonColorType colorType)
    {
        if (dragonColorDescriptionList.ContainsKey(colorType))
            return dragonColorDescriptionList[colorType];

        return null;
    }

    /// <summary>
    /// Stops, reparents, deactivates and hides the instances currently under fxPool. Instances
    /// popped into play or found in the scene are elsewhere and are not touched.
    /// </summary>
    private void DisableAllEffects()
    {
        for (int i = 0; i < fxPool.childCount; i++)
        {
            Transform fx = fxPool.GetChild(i);

            if (fx == null)
                continue;

            FxBehaviour fxBeh = fx.GetComponent<FxBehaviour>();

            if (fxBeh == null)
                return;
            
            fxBeh.Stop();
            fxBeh.transform.parent = fxPool;
            fxBeh.gameObject.SetActive(false);
            fxBeh.transform.localPosition = HIDE_POSITION;
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip the next entry. Each finished effect is stopped
    /// and parked under fxPool. It is pushed back only if a pool exists for its EffectName, then
    /// deactivated and dropped from usedFxList.
    /// </summary>
    private void CheckFinishedEffects()
    {
        for (int i = usedFxList.Count - 1; i >= 0; i--)
        {
            if (usedFxList[i].IsFinished)
            {
                usedFxList[i].Stop();
                usedFxList[i].transform.parent = fxPool;
                usedFxList[i].transform.localPosition = HIDE_POSITION;
                if (fxPoolList.ContainsKey(usedFxList[i].EffectName))
                    fxPoolList[usedFxList[i].EffectName].Push(usedFxList[i]);
                usedFxList[i].gameObject.SetActive(false);
                usedFxList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Moves every pooled and playing effect to the Default layer. The named getters return
    /// instances already in those pools, so they repeat the change on those objects.
    /// </summary>
    public void OnConnectionLost()
    {
        string layerName = LayerUtils.DEFAULT;

        foreach (var poolList in fxPoolList)
        {
            foreach (var obj in poolList.Value)
            {
                Utils3D.SetLayerRecursively(obj.gameObject, LayerMask.NameToLayer(layerName));
            }
        }

        for (int i = 0; i < usedFxList.Count; i++)
        {
            Utils3D.SetLayerRecursively(usedFxList[i].gameObject, LayerMask.NameToLayer(layerName));
        }

        FxBehaviour fxBeh = GetAttackTransitionFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(layerName));
        }

        fxBeh = GetDragonAttackFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(layerName));
        }
        
        fxBeh = GetDragonStealFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(layerName));
        }

        fxBeh = GetAttackTransitionBackFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(layerName));
        }

        fxBeh = GetAttackTransitionBackFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(layerName));
        }

        fxBeh = GetDragonRouletteFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(layerName));
        }

        fxBeh = GetEvilDragonRouletteFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(layerName));
        }
    }

    /// <summary>
    /// Restores each object's layer from its description's LayerName, so a UI effect goes back to
    /// its configured layer rather than UI.
    /// </summary>
    public void OnConnectionEstablish()
    {
        foreach (var poolList in fxPoolList)
        {
            foreach (var obj in poolList.Value)
            {
                Utils3D.SetLayerRecursively(obj.gameObject, LayerMask.NameToLayer(obj.fxDescription.LayerName));
            }
        }

        for (int i = 0; i < usedFxList.Count; i++)
        {
            Utils3D.SetLayerRecursively(usedFxList[i].gameObject, LayerMask.NameToLayer(usedFxList[i].fxDescription.LayerName));
        }

        FxBehaviour fxBeh = GetAttackTransitionFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(fxBeh.fxDescription.LayerName));
        }

        fxBeh = GetDragonAttackFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(fxBeh.fxDescription.LayerName));
        }

        fxBeh = GetDragonStealFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(fxBeh.fxDescription.LayerName));
        }

        fxBeh = GetAttackTransitionBackFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(fxBeh.fxDescription.LayerName));
        }

        fxBeh = GetAttackTransitionBackFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(fxBeh.fxDescription.LayerName));
        }

        fxBeh = GetDragonRouletteFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(fxBeh.fxDescription.LayerName));
        }

        fxBeh = GetEvilDragonRouletteFxBehaviour();
        if (fxBeh != null)
        {
            Utils3D.SetLayerRecursively(fxBeh.gameObject, LayerMask.NameToLayer(fxBeh.fxDescription.LayerName));
        }
    }

    /// <summary>
    /// Destroys every child of fxRoot and fxPool immediately, then calls Dispose on each remaining
    /// pooled behaviour. It empties the pools before the base disposal.
    /// </summary>
    public override void Dispose()
    {
        for (int i = fxRoot.childCount - 1; i >= 0; i--)
        {
            Transform tr = fxRoot.GetChild(i);
            GameObject.DestroyImmediate(tr.gameObject);
        }

        for (int i = fxPool.childCount - 1; i >= 0; i--)
        {
            Transform tr = fxPool.GetChild(i);
            GameObject.DestroyImmediate(tr.gameObject);
        }

        foreach (var item in fxPoolList.Values)
        {
            while (item.Count > 0)
            {
                FxBehaviour fx = item.Pop();
                fx.Dispose();
            }
        }

        fxPoolList.Clear();

        base.Dispose();
    }
}
