/// <summary>
/// Entries of the settings menu. The value picks the "settings_menu_N" text and the
/// "settings_icon_N" sprite: 0 to 12 in SettingsForm.FrameOrder's order, and 99 for Halloween.
/// </summary>
public enum SettingsMenuEnum
{
    None = -1,
    Play = 0,
    IslandView = 1,
    MyIslands = 2,
    MyDragons = 3,
    IslandShop = 4,
    News = 5,
    Collections = 6,
    Tournaments = 7,
    Leaderboards = 8,
    SpinGoldShop = 9,
    DailyBonus = 10,
    InviteFriends = 11,
    Settings = 12,
    Halloween = 99
}
