namespace Dragon
{
    /// <summary>
    /// Dragon abilities, as the server's ability ids 0 to 9 (DragonsManager.ABILITIES_COUNT).
    /// None is the -1 that means no ability. Id 6 is the one the scene selector clears by itself, and
    /// Auto sends nothing when used, so Auto is 6.
    /// </summary>
    public enum Ability
    {
        None = -1,
        Swiftness = 1,
        Auto = 6
    }
}
