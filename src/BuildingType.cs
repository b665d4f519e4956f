/// <summary>
/// An island's five buildings. The value is the index into IslandData's array and the
/// server's building number (0 to 4, in the order of the "kingdom".."gun" texts). Count is the
/// number of buildings; None means no building.
/// </summary>
public enum BuildingType
{
    None = -1,
    Kingdom = 0,
    Zappelin = 1,
    Bank = 2,
    Spin = 3,
    Gun = 4,
    Count = 5
}
