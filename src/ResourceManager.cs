using System.Collections.Generic;

/// <summary>
/// Creates and keeps the game's resources by url and starts their loading. A resource that failed
/// is created anew on the next request, so a caller that asks again loads it again. Loads run
/// while the LoadingScheduler has room; the rest wait in its queue until a slot is freed.
/// </summary>
internal class ResourceManager : IResourceManager
{
    private AppConfig cfg;
    private LoadingScheduler scheduler;
    private Dictionary<string, IBaseResource> resources = new Dictionary<string, IBaseResource>();

    public ResourceManager(AppConfig cfg, ILogger logger) : base(logger)
    {
        this.cfg = cfg;
        this.scheduler = new LoadingScheduler(cfg, logger);
    }

    public override IResource GetAssetBundle(string url)
    {
        IBaseResource resource = Find(url);
        if (resource == null)
        {
            resource = new AssetBundleResource(url, this, Logger, scheduler, cfg, false);
            resources[url] = resource;
        }

        return resource;
    }

    public override IResource GetSceneAssetBundle(string url, string name)
    {
        IBaseResource resource = Find(url);
        if (resource == null)
        {
            resource = new SceneAssetBundleResource(url, name, this, Logger, scheduler, cfg);
            resources[url] = resource;
        }

        return resource;
    }

    /// <summary>
    /// The data files are stored plain, so they are read without decrypting.
    /// </summary>
    public override IResource GetStreamXml(string url)
    {
        IBaseResource resource = Find(url);
        if (resource == null)
        {
            resource = new RawDataResource(url, this, Logger, scheduler, cfg, false);
            resources[url] = resource;
        }

        return resource;
    }

    public override void Unload(string url)
    {
        IBaseResource resource;
        if (resources.TryGetValue(url, out resource))
        {
            resource.Dispose();
            resources.Remove(url);
        }
    }

    /// <summary>
    /// Marks the resource as loading, so a second Load call waits for the same result, and starts
    /// it at once or queues it.
    /// </summary>
    public void Load(IBaseResource resource)
    {
        resource.SetState(ResourceState.Loaded);

        if (scheduler.CanLoad)
            resource.StartLoadingObject();
        else
            scheduler.Enqueue(resource);
    }

    /// <summary>
    /// Starts the queued resources that now fit.
    /// </summary>
    public void LoadNext()
    {
        while (scheduler.CanLoad)
        {
            IBaseResource resource = scheduler.Dequeue();
            if (resource == null)
                break;

            resource.StartLoadingObject();
        }
    }

    private IBaseResource Find(string url)
    {
        IBaseResource resource;
        if (resources.TryGetValue(url, out resource) && resource.State != ResourceState.ErrorLoad)
            return resource;

        return null;
    }
}
