using System;
using UnityEngine;

/// <summary>
/// A bundle that holds a scene: once the bundle is in, the scene called Name is loaded additively
/// through a SceneAsyncLoader, and only then is the resource ready. A scene that can't be loaded
/// ends in OnError.
/// </summary>
internal class SceneAssetBundleResource : AssetBundleResource
{
    private string name;

    public SceneAssetBundleResource(string url, string name, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg)
        : base(url, resourceManager, logger, scheduler, cfg, false)
    {
        this.name = name;
    }

    public string Name
    {
        get { return name; }
    }

    /// <summary>
    /// Loads and calls onReady or onError once; either may be null.
    /// </summary>
    public void Load(Action onReady, Action onError)
    {
        EventHandler ready = null;
        EventHandler error = null;
        ready = (sender, e) =>
        {
            OnReady -= ready;
            OnError -= error;
            if (onReady != null)
                onReady();
        };
        error = (sender, e) =>
        {
            OnReady -= ready;
            OnError -= error;
            if (onError != null)
                onError();
        };
        OnReady += ready;
        OnError += error;
        Load();
    }

    protected override void OnBundleLoaded()
    {
        SceneAsyncLoader sceneLoader = new GameObject("SceneAsyncLoader").AddComponent<SceneAsyncLoader>();
        sceneLoader.OnComplete += OnSceneLoaded;
        sceneLoader.OnFailure += OnSceneFailed;
        sceneLoader.Load(Name, Logger);
    }

    private void OnSceneLoaded(object sender, EventArgs e)
    {
        UnityEngine.Object.Destroy((sender as SceneAsyncLoader).gameObject);
        FireOnReady();
    }

    private void OnSceneFailed(object sender, EventArgs e)
    {
        UnityEngine.Object.Destroy((sender as SceneAsyncLoader).gameObject);
        FireOnError();
    }

    /// <summary>
    /// For a scene whose root is not in the hierarchy: the bundle's prefab called Name is
    /// instantiated as that root, and OnReady fires again. A bundle without it ends in OnError.
    /// </summary>
    public void InstantiatePrefab()
    {
        GameObject prefab = Bundle.LoadAsset<GameObject>(Name);
        if (prefab == null)
        {
            FireOnError();
            return;
        }

        GameObject root = UnityEngine.Object.Instantiate(prefab);
        root.name = Name;
        FireOnReady();
    }
}
