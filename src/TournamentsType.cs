/// <summary>
/// Tournament kinds, as the server's "tType". The value picks the "tournament_N" text and
/// banner (keys 1 to 5).
/// </summary>
public enum TournamentsType
{
    BestThiefOfGold = 1,
    BestThiefOfSpins = 2,
    BestIslandsDefender = 3,
    BestInArena = 4,
    BestAgainstInvasion = 5
}
