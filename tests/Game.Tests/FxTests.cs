/*
 * Runs FxManager over a lobby built from bare GameObjects and checks three things: the
 * transition-back effect reaching Complete, attack smoke on an island building ended by Destroy,
 * and the lobby camera's move animation. StartFx resets EngineLoop, builds the camera rig and
 * lobby nodes, then calls Init and steps frames until OnReady fires. This works because every
 * bundle the resource manager returns reports ready without loading. Timings are checked as
 * windows between two EngineLoop calls.
 */
using UnityEngine;
using Xunit;

public class FxTests
{
    /// <summary>
    /// The stand-in holds no bundles, so the effects bundle loads empty and FxManager pools the
    /// effects that cfg/fx.xml places in the lobby scene.
    /// </summary>
    private class EmptyBundle : AssetBundleResource
    {
        public EmptyBundle(string url, ResourceManager manager, ILogger logger, AppConfig cfg)
            : base(url, manager, logger, null, cfg, true)
        {
        }

        public override void Load()
        {
            // Signals ready straight away, without fetching anything.
            FireOnReady();
        }
    }

    private class LobbyResources : ResourceManager
    {
        private readonly AppConfig cfg;

        public LobbyResources(AppConfig cfg, ILogger logger) : base(cfg, logger)
        {
            this.cfg = cfg;
        }

        public override IResource GetAssetBundle(string url)
        {
            // Every URL, whatever it names, yields a new EmptyBundle.
            return new EmptyBundle(url, this, Logger, cfg);
        }
    }

    private static Transform Node(string name, Transform parent)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }

    /// <summary>
    /// The lobby as SceneLoadingManager hands it to FxManager: the FX camera on its rig, the FX and
    /// FXPool roots, and the in-scene effects.
    /// </summary>
    private static FxManager StartFx(AppConfig config, out Transform lobby)
    {
        EngineLoop.Reset();
        Node("FxCamera", new GameObject("FxCameraRig").transform).gameObject.AddComponent<Camera>();
        lobby = new GameObject("lobby").transform;
        Node("TransitionBack", lobby);
        // Only one damage_smoke is placed; the attack test relies on that when a second attack
        // finds none free.
        Node("damage_smoke", lobby);

        var logger = new UnityLogger();
        var fx = new FxManager(new LobbyResources(config, logger), new PathBuilder(false, false, config), logger, config);
        bool ready = false;
        // Subscribed before Init so that a ready raised during Init is not missed.
        fx.OnReady += (s, e) => ready = true;
        fx.Init(Node("FX", lobby), Node("FXPool", lobby), lobby);
        Assert.True(EngineLoop.RunUntil(() => ready, 5f));
        return fx;
    }

    [Fact]
    public void TransitionBackPlaysToItsCompleteEvent()
    {
        var fx = StartFx(new AppConfig(), out _);
        var back = fx.GetAttackTransitionBackFxBehaviour() as AttackFxTransitionBack;
        int completed = 0;
        back.SetTriggerName("theft_roulette_start");
        back.Complete += (s, e) => completed++;

        back.Play();
        Assert.False(back.IsFinished);
        // The effect must still be running after one second and complete within the next, so
        // Complete fires once between one and two seconds after Play.
        EngineLoop.Run(1f);
        Assert.Equal(0, completed);

        Assert.True(EngineLoop.RunUntil(() => completed == 1, 1f));
        Assert.True(back.IsFinished);
    }

    [Fact]
    public void AttackSmokesTheBuildingAndDestroyLeavesItsEmptyLot()
    {
        var config = new AppConfig();
        var fx = StartFx(config, out var lobby);
        var islandRoot = Node("island_0", lobby);
        var bank = Node("bank", islandRoot);
        var built = Node("bank_3", bank).gameObject;
        var lot = Node("bank_0", bank).gameObject;
        var gun = Node("gun", islandRoot);

        var data = new IslandData();
        var buildings = data.GetAllBuildings();
        // Slot i gets building type i at level 3, which matches the bank_3 node built above, while
        // bank_0 stands for the empty lot.
        for (int i = 0; i < buildings.Length; i++)
        {
            buildings[i] = new BuildingData { type = (BuildingType)i, level = 3 };
        }
        var island = new Island(islandRoot, new PathBuilder(false, false, config), fx);
        island.Data = data;
        // Setting Data shows the node for the bank's level and hides its level 0 lot.
        Assert.True(built.activeSelf);
        Assert.False(lot.activeSelf);

        island.Attack(BuildingType.Bank);
        var smoke = bank.GetComponentInChildren<SmokeFxBehaviour>();
        Assert.NotNull(smoke);
        Assert.False(smoke.IsFinished);

        // The lobby holds one smoke, in use at the bank: a second building attacked meanwhile
        // gets none, and the attack still goes through.
        island.Attack(BuildingType.Gun);
        Assert.Null(gun.GetComponentInChildren<SmokeFxBehaviour>());
        Assert.False(smoke.IsFinished);

        // Destroy swaps the bank back to its level 0 lot and finishes the smoke it held.
        island.Destroy(BuildingType.Bank);
        Assert.False(built.activeSelf);
        Assert.True(lot.activeSelf);
        Assert.True(smoke.IsFinished);
    }

    [Fact]
    public void CameraMoveHoldsTheFormsUntilItArrives()
    {
        EngineLoop.Reset();
        var camera = GameSession.LobbyCamera();

        // CurrentPosition changes as soon as MoveTo is called while the animation runs on: it is
        // still going at 0.9 seconds and done by 1.1.
        camera.MoveTo(CameraPositions.Island);
        Assert.Equal(CameraPositions.Island, camera.CurrentPosition);
        EngineLoop.Run(0.9f);
        Assert.True(camera.IsInAnimation);

        Assert.True(EngineLoop.RunUntil(() => !camera.IsInAnimation, 0.2f));
        // CameraBehaviour.Instance is the object LobbyCamera made, so the final position is read
        // through that shared instance.
        Assert.Equal(CameraPositions.Island, CameraBehaviour.Instance.CurrentPosition);
    }
}
