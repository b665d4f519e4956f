/// <summary>
/// Roulette sectors. Values 0 to 11 are the wheel's sector indices (the server's "slot").
/// The gold sectors sit at 1, 4, 7 and 10, as RouletteForm's labels and colours show; the
/// others follow the case order of RouletteForm.CreateSectorEffect. Gold is the shared gold
/// icon and not a wheel index.
/// </summary>
public enum SectorType
{
    Attack = 0,
    Gold1 = 1,
    StealSpin = 2,
    StealGold = 3,
    Gold2 = 4,
    Egg = 5,
    PvP = 6,
    Gold3 = 7,
    Dragon = 8,
    SpinBottle = 9,
    Gold4 = 10,
    Defence = 11,
    Gold = 12
}
