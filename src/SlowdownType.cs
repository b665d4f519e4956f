/// <summary>
/// How the roulette slows down.
/// </summary>
public enum SlowdownType
{
    None,
    Normal
}
