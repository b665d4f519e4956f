/// <summary>
/// Holds a name and island type, defaulting to empty and None.
/// </summary>
class UniqueIslandData
{
    public string name = string.Empty;
    public IslandType islandType = IslandType.None;

    public UniqueIslandData()
    {

    }
}
