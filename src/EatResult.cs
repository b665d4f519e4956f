/// <summary>
/// What a dragon gained from eating, as the server's "eatResult".
/// </summary>
public enum EatResult
{
    None = 0,
    Level = 1,
    Attack = 2,
    Defence = 3
}
