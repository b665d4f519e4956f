/// <summary>
/// Server error codes as DragonsManager writes them to the log; the codes are those of
/// DragonErrors.
/// </summary>
public enum Errors
{
    NoGold = (int)DragonErrors.NoGold
}
