/// <summary>
/// Names for news events where the code speaks of game events. AttackForm compares a friend's
/// AvatarFrameData.Event, a NewsMessageType, with None here.
/// </summary>
public static class GameEvents
{
    public const NewsMessageType None = NewsMessageType.None;
}
