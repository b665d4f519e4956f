/// <summary>
/// What the auth server hands back for a login: the game (lobby) server's URL that Transport
/// posts to, and the tickets. Transport sends LobbyTicket as the "ticket" header of every
/// command; ClientTransportManager clears both tickets on a disconnect.
/// </summary>
public class PlayerLoginData
{
    public string ServerUrl;
    public string LobbyTicket;
    public string InstanceTicket;
}
