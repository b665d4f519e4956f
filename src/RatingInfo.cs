/// <summary>
/// Holds one player's rating entry: name, position, score, avatar link, island and shield ids,
/// login and progress flags. Only Position and Score can change after construction, and CompareTo
/// orders entries by Position ascending.
/// </summary>
internal class RatingInfo : System.IComparable<RatingInfo> 
{
    public string PlayerName { get; private set; }
    public int Position { get; set; }
    public int Score { get; set; }
    public string AvatarURL { get; private set; }
    public int IslandId { get; private set; }
    public int ShieldId { get; private set; }
    public string LoginName { get; private set; }
    public bool IsMine { get; private set; }
    
    public bool IsGzdDefeated { get; private set; }
    public bool IsPrincessFreed { get; private set; }
    
    /// <summary>
    /// Argument order differs from property order: avatarUrl comes before score.
    /// </summary>
    public RatingInfo(string playerName, int position, string avatarUrl, int score, int islandId, int shield, string login, bool isMine, bool gzdKilled, bool princessFreed) 
    {
        Position = position;
        PlayerName = playerName;
        AvatarURL = avatarUrl;
        Score = score;
        IslandId = islandId;
        ShieldId = shield;
        LoginName = login;
        IsMine = isMine;
        IsGzdDefeated = gzdKilled;
        IsPrincessFreed = princessFreed;
    }
    
    public override string ToString()
    {
		return string.Format("(PlayerName = {0}, Position = {1}, Login = {2})", PlayerName, Position, LoginName);
    }
    
    /// <summary>
    /// Ties in Position compare as 0, and a null other throws NullReferenceException.
    /// </summary>
    public int CompareTo(RatingInfo other)
	{
		return Position.CompareTo(other.Position);
	}
}
