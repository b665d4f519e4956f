/// <summary>
/// A friend's state in a dragon defense, as the server's "status" (1 when missing).
/// </summary>
public enum DragonDefenseFriendState
{
    Invite = 1,
    Invited = 2,
    Received = 3
}
