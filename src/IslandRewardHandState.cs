/// <summary>
/// Steps of the hand hint on the island reward form.
/// </summary>
public enum IslandRewardHandState
{
    None,
    Wait,
    Hide
}
