/// <summary>
/// Steps of a shield flying to the info panel.
/// </summary>
public enum ShieldFlyState
{
    None,
    FlyToPanel,
    FlyAway,
    Finish
}
