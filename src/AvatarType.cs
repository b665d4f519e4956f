/// <summary>
/// What an avatar frame shows.
/// </summary>
public enum AvatarType
{
    Dragon,
    Emblem
}
