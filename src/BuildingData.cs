/// <summary>
/// One building of an island as IslandData.Read fills it from the server: its level, whether it
/// is broken, the price of each level and the share of a price that a repair costs.
/// </summary>
public class BuildingData
{
    public int Id;
    public BuildingType type;
    public int level;
    public bool broken;
    /// <summary>
    /// Indexed by level; null when the server sent no prices for the building.
    /// </summary>
    public int[] prices;
    public float repairCoef;
}
