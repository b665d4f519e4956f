/// <summary>
/// Error codes in the "error" field of the dragon commands' replies; 0 is success.
/// AbilitiesFrame receives them negated.
/// </summary>
public enum DragonErrors
{
    NoGold = 1
}
