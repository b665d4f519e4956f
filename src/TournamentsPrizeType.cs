/// <summary>
/// Tournament prizes, as the server's prize "type".
/// </summary>
public enum TournamentsPrizeType
{
    Spins = 0,
    StealGold = 1,
    StealSpins = 2,
    Shield = 3,
    Eggs = 4,
    Gold = 5
}
