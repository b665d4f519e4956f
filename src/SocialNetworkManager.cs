/*
 * Every instance member forwards straight to the network passed to the constructor, and Login and
 * LogOut first send a log line. The static instance is what the rest of the game reaches through
 * Instance.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The game's door to the social network: login state, friends and invites, handed on to the
/// network it was made with. The start makes it and calls Set.
/// </summary>
internal class SocialNetworkManager : IGameManager
{
    private static SocialNetworkManager instance;
    /// <summary>
    /// Null until Set first runs. A later Set replaces it, but callers that kept the old object
    /// still hold that one.
    /// </summary>
    public static SocialNetworkManager Instance { get { return instance; } }
    public static void Set(SocialNetworkManager theInstance) { instance = theInstance; }

    private readonly ISocialNetwork network;

    public SocialNetworkManager(ILogger logger, ISocialNetwork network) : base(logger)
    {
        this.network = network;
    }

    /// <summary>
    /// Only starts the wrapped network; nothing is set up here beyond that.
    /// </summary>
    public override void Start()
    {
        network.Start();
    }

    public bool IsLoginned { get { return network.IsLoginned; } }

    public string SocialAvatar { get { return network.SocialAvatar; } }

    /// <summary>
    /// Both callbacks go to network.Login unchanged, so which one runs, and when, is decided there.
    /// </summary>
    public void Login(EventHandler<SocialEventArgs> onSuccess, EventHandler<SocialEventArgs> onFailure)
    {
        Logger.Send("SocialNetworkManager :: Login");
        network.Login(onSuccess, onFailure);
    }

    public void LogOut()
    {
        Logger.Send("SocialNetworkManager :: LogOut");
        network.LogOut();
    }

    public List<string> GetFriends()
    {
        return network.GetFriends();
    }

    public bool IsFriend(string id)
    {
        return network.IsFriend(id);
    }

    public bool ExistFriendPermission()
    {
        return network.ExistFriendPermission();
    }

    public List<FriendInviteData> GetInvitableFriends()
    {
        return network.GetInvitableFriends();
    }

    public void Invite(string message, List<string> to, Action<List<string>> result)
    {
        network.Invite(message, to, result);
    }
}
