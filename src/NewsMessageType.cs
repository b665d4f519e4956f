/// <summary>
/// News events, as the server's "lastevent". The value also picks the "news_message_N" text,
/// so the values stay within the keys 1 to 25 that the localization table has; PresentedGift
/// is 11, the key that has the per-present variants "news_message_11_N". None is a plain
/// friend with no event.
/// </summary>
public enum NewsMessageType
{
    None = 0,
    TryAttack = 1,
    DamageBuilding = 2,
    DestroyBuilding = 3,
    TryStealGold = 4,
    StealGold = 5,
    TryStealSpin = 6,
    StealSpin = 7,
    FriendJoined = 8,
    PresentedGift = 11,
    YourDragonWon = 12,
    YourDragonLose = 13,
    YourDragonWonAndGetAttack = 14,
    YourDragonWonAndGetDefence = 15,
    InviteToPveBattle = 16,
    PVEHelp = 17,
    AngryDragonDidNothing = 18,
    AngryDragonDestroyedBuilding = 19,
    AngryDragonDamagedBuilding = 20,
    TournamentWin = 22,
    TournamentEnds = 23,
    PvPAttacked = 24,
    HalloweenEvent = 25
}
