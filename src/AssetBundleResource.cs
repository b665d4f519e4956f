using System;
using UnityEngine;

/// <summary>
/// An asset bundle fetched through an AssetBundleLoader. A bundle is fetched through a slot of the
/// LoadingScheduler, which may point it at one of the configured graphics servers; a local
/// resource (the data files) is read from its own url. A request that fails, or that returns
/// something that is not a bundle, ends in OnError.
/// </summary>
internal class AssetBundleResource : IBaseResource
{
    /// <summary>
    /// Bytes of all the bundles fetched so far; the loading image shows progress from it.
    /// </summary>
    public static int TotalBytesDownloaded = 0;

    protected LoadingScheduler scheduler;
    protected AppConfig cfg;
    private bool local;
    private LoadingSlot? slot;
    private AssetBundleLoader loader;
    private AssetBundle bundle;

    public AssetBundleResource(string url, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg, bool local)
        : base(url, resourceManager, logger)
    {
        this.scheduler = scheduler;
        this.cfg = cfg;
        this.local = local;
    }

    public AssetBundle Bundle
    {
        get { return bundle; }
    }

    public override object Data
    {
        get { return bundle; }
    }

    public override void StartLoadingObject()
    {
        string loadUrl = Url;
        if (!local)
        {
            slot = scheduler.CreateSlot(Url);
            loadUrl = slot.Value.url;
        }

        loader = new GameObject("AssetBundleLoader").AddComponent<AssetBundleLoader>();
        loader.OnComplete += OnComplete;
        loader.Load(loadUrl);
    }

    protected virtual void OnComplete(object sender, EventArgs e)
    {
        AssetBundleLoader loader = sender as AssetBundleLoader;
        if (loader != null && loader.WWW != null && loader.WWW.error == null && loader.WWW.assetBundle != null)
        {
            bundle = loader.WWW.assetBundle;
            TotalBytesDownloaded += loader.WWW.bytes.Length;
            ReleaseLoaderObject(loader);
            OnBundleLoaded();
        }
        else
        {
            if (Logger != null)
                Logger.Send("Can't load bundle " + Url + ": " + (loader != null && loader.WWW != null ? loader.WWW.error : "no loader"), ErrorLevel.warning);
            FireOnError();
        }
    }

    /// <summary>
    /// Called once the bundle is in; a plain bundle is ready at once.
    /// </summary>
    protected virtual void OnBundleLoaded()
    {
        FireOnReady();
    }

    /// <summary>
    /// Drops the loader's game object and frees its scheduler slot, then lets the manager start a
    /// resource that was waiting for one.
    /// </summary>
    protected void ReleaseLoaderObject(AssetBundleLoader loader)
    {
        loader.OnComplete -= OnComplete;
        UnityEngine.Object.Destroy(loader.gameObject);
        this.loader = null;

        scheduler.DestroySlot(slot);
        slot = null;

        resourceManager.LoadNext();
    }

    protected override void FireOnReady()
    {
        state = ResourceState.Ready;
        base.FireOnReady();
    }

    /// <summary>
    /// A loader still held (the request failed) is released here.
    /// </summary>
    protected override void FireOnError()
    {
        if (loader != null)
            ReleaseLoaderObject(loader);

        state = ResourceState.ErrorLoad;
        base.FireOnError();
    }
}
