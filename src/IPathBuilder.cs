using System.Collections.Generic;

/// <summary>
/// Where the game finds its files: the bundles, the data files, the language sets and the banner
/// images. PathBuilder gives the paths under the streaming assets folder.
/// </summary>
internal abstract class IPathBuilder
{
    /// <summary>
    /// The prefix put before every streaming assets path, such as a scheme or a root.
    /// </summary>
    protected abstract string getFilesystemPath();

    public abstract string GetScenePath(string name);

    public abstract string GetIslandPath(string name);

    public abstract string GetIslandsPath(int id);

    public abstract string GetMainXml();

    public abstract string GetFxXml();

    public abstract string GetIslandMeshXml();

    public abstract string GetDragonColorXml();

    /// <summary>
    /// The Resources path of the build version text.
    /// </summary>
    public abstract string GetBuildVersionPath();

    /// <summary>
    /// The language set for a language code such as 1033.
    /// </summary>
    public abstract string GetLocalizationSetUrl(int lngCode);

    public abstract string GetGuiItemsPath(string name);

    public abstract string GetUserData();

    public abstract string GetNewUserData();

    public abstract string GetGuiPath(string name);

    public abstract string GetFxPath(string name);

    public abstract string GetBuildingName(BuildingType buildingType);

    public abstract string GetBuildingUniq(int islandId, BuildingType buildingType, int buildingLevel, bool broken = false);

    /// <summary>
    /// The resource servers' roots, as the lobby sends them.
    /// </summary>
    public abstract void SetResourcePaths(List<string> paths);

    public abstract string GetRandomPath(string filename);

    public abstract string GetBannerImagePath(string filename, string language);

    public abstract string GetBannerImagePath(string filename);
}
