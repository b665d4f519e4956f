/// <summary>
/// Holds one player's tournament rating entry and defines its sort order. Sorting a list of entries
/// puts the highest gold count first, then falls back to silver, bronze and tournament points, all
/// descending, and finally to player name ascending.
/// </summary>
internal class TournamentsInfo : System.IComparable<TournamentsInfo>
{
    public TournamentsInfo(string playerName, int position, string avatarUrl, int score, int islandId, int shield, string login, int gold, int silver, int bronze, int tournamentPoints, bool isMine, bool gzdKilled, bool princessFreed, TournamentsManager.TournamentsRatingType tournamentsType)
    {
        Position = position;
        PlayerName = playerName;
        AvatarURL = avatarUrl;
        Score = score;
        IslandId = islandId;
        ShieldId = shield;
        LoginName = login;
        Gold = gold;
        Silver = silver;
        Bronze = bronze;
        TournamentPoints = tournamentPoints;
        IsMine = isMine;
        IsGzdDefeated = gzdKilled;
        IsPrincessFreed = princessFreed;
        TournamentsType = tournamentsType;
    }

    public string PlayerName { get; private set; }
    /// <summary>
    /// Position and Score are the only publicly writable properties, so they can change after
    /// construction while the other fields stay fixed.
    /// </summary>
    public int Position { get; set; }
    public int Score { get; set; }
    public string AvatarURL { get; private set; }
    public int IslandId { get; private set; }
    public int ShieldId { get; private set; }
    public string LoginName { get; private set; }
    public int Gold { get; private set; }
    public int Silver { get; private set; }
    public int Bronze { get; private set; }
    public int TournamentPoints { get; private set; }
    public bool IsMine { get; private set; }
    public bool IsGzdDefeated { get; private set; }
    public bool IsPrincessFreed { get; private set; }
    public TournamentsManager.TournamentsRatingType TournamentsType { get; private set; }

    public override string ToString()
    {
        return string.Format("(PlayerName = {0}, Position = {1}, Login = {2})", PlayerName, Position, LoginName);
    }

    /// <summary>
    /// The other entry must not be null, since its Gold is read at once.
    /// </summary>
    public int CompareTo(TournamentsInfo other)
    {
        // -1 : меньше
        //  1 : больше
        // первый критерий - золото
        int r = other.Gold.CompareTo(Gold);
        if (r != 0)
            return r;

        // второй критерий - серебро
        r = other.Silver.CompareTo(Silver);
        if (r != 0)
            return r;

        // третий критерий - бронза
        r = other.Bronze.CompareTo(Bronze);
        if (r != 0)
            return r;

        // четвертый критерий - очки
        r = other.TournamentPoints.CompareTo(TournamentPoints);
        if (r != 0)
            return r;
        // Reached only when all medal counts and points are equal, so the name order decides ties.
        return PlayerName.CompareTo(other.PlayerName);
    }
}
