/// <summary>
/// Hands out the game's resources by url. A resource is created on first request and kept, so the
/// same url gives the same resource until it is unloaded.
/// </summary>
internal abstract class IResourceManager : IGameManager
{
    protected IResourceManager(ILogger logger) : base(logger)
    {
    }

    /// <summary>
    /// An AssetBundleResource for the bundle at url.
    /// </summary>
    public abstract IResource GetAssetBundle(string url);

    /// <summary>
    /// A SceneAssetBundleResource for the bundle at url that holds the scene called name.
    /// </summary>
    public abstract IResource GetSceneAssetBundle(string url, string name);

    /// <summary>
    /// A resource that reads the data file at url; its Xml is the parsed file.
    /// </summary>
    public abstract IResource GetStreamXml(string url);

    public abstract void Unload(string url);
}
