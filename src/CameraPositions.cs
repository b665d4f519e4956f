/// <summary>
/// Places the camera moves between.
/// </summary>
public enum CameraPositions
{
    None,
    Roulette,
    Island,
    Attack,
    Theft,
    PvP,
    Bonus
}
