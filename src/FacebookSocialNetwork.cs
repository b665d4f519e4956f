/*
 * Logs in to Facebook with read permissions, starting the SDK first when it is not ready yet. A
 * successful login stores the user id and an avatar address, then asks the Graph API for the name
 * before reporting success. After that it requests both friend lists at once. The friends and
 * invitableFriends lists are kept on the object, refilled by their Graph callbacks and emptied on
 * LogOut. Invites are app requests whose callback reports the ids that were reached.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Facebook login. After logging in it reads the user's name, then their friends who play and those
/// who may be invited; the login is reported once the name is known. Invites are sent as app
/// requests to the invitable friends' tickets.
/// </summary>
internal class FacebookSocialNetwork : ISocialNetwork
{
    private static readonly string[] PERMISSIONS = { "public_profile", "user_friends" };
    private const string FRIENDS_PERMISSION = "user_friends";

    private readonly ILogger logger;
    private readonly List<string> friends = new List<string>();
    private readonly List<FriendInviteData> invitableFriends = new List<FriendInviteData>();

    public FacebookSocialNetwork(ILogger logger)
    {
        this.logger = logger;
    }

    public override bool IsLoginned { get { return FB.IsLoggedIn; } }

    public override void Start()
    {
        FB.Init();
    }

    public override void Login(EventHandler<SocialEventArgs> onSuccess, EventHandler<SocialEventArgs> onFailure)
    {
        // The handlers go to the base before any SDK call, because the SDK callbacks below raise
        // onLoginSuccess or onLoginFailure later.
        base.Login(onSuccess, onFailure);
        if (FB.IsInitialized)
        {
            FB.LogInWithReadPermissions(PERMISSIONS, OnLoginResult);
        }
        else
        {
            // When the SDK is not started, the login is chained to Init's callback so it waits for
            // initialisation to finish.
            FB.Init(() => FB.LogInWithReadPermissions(PERMISSIONS, OnLoginResult));
        }
    }

    public override void LogOut()
    {
        FB.LogOut();
        // Clears the cached identity and both friend lists, so the next login starts with none of
        // the previous account's data.
        SocialId = null;
        SocialName = null;
        SocialAvatar = null;
        friends.Clear();
        invitableFriends.Clear();
    }

    public override List<string> GetFriends()
    {
        // Hands out the live list, not a copy: callers see it empty while the friends request is
        // in flight and see it change when OnFriends refills it.
        return friends;
    }

    public override List<FriendInviteData> GetInvitableFriends()
    {
        return invitableFriends;
    }

    public override bool IsFriend(string id)
    {
        return friends.Contains(id);
    }

    public override bool ExistFriendPermission()
    {
        AccessToken token = AccessToken.CurrentAccessToken;
        // With no current token the answer is false; otherwise the permissions are put in a list
        // so Contains can check for the friends permission.
        return token != null && new List<string>(token.Permissions).Contains(FRIENDS_PERMISSION);
    }

    /// <summary>
    /// Reports the ids the request went to; an empty list when it was cancelled or failed.
    /// </summary>
    public override void Invite(string message, List<string> to, Action<List<string>> result)
    {
        FB.AppRequest(message, to, callback: response =>
        {
            // result is called once per response. An error, a cancel or a null To all give an
            // empty list, so callers need no null check.
            List<string> sent = new List<string>();
            if (string.IsNullOrEmpty(response.Error) && !response.Cancelled && response.To != null)
            {
                sent.AddRange(response.To);
            }
            result(sent);
        });
    }

    /// <summary>
    /// No caller posts to the feed.
    /// </summary>
    public override void Public(string publicParam, string publicText, string externMod)
    {
    }

    private void OnLoginResult(ILoginResult result)
    {
        // Three outcomes count as failure: a cancel, an error text, or no error but the SDK still
        // not logged in. In the last case the reported error is result.Error, which may be empty.
        if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
        {
            string error = result.Cancelled ? "cancelled" : result.Error;
            logger.Send("FacebookSocialNetwork :: login failed: " + error, ErrorLevel.warning);
            onLoginFailure(this, new SocialEventArgs { Type = SocialNetworkType.Facebook, Error = error });
            return;
        }

        // The avatar address is built from the user id alone, so it is set before the profile
        // request.
        SocialId = result.AccessToken.UserId;
        SocialAvatar = "https://graph.facebook.com/" + SocialId + "/picture?type=square";
        // Success is held back until this profile request answers.
        FB.API("me?fields=id,name", HttpMethod.GET, OnProfile);
    }

    private void OnProfile(IGraphResult result)
    {
        object name;
        // When the answer has no name, SocialName keeps its previous value, and success is still
        // reported.
        if (result.ResultDictionary != null && result.ResultDictionary.TryGetValue("name", out name))
        {
            SocialName = name.ToString();
        }
        logger.Send("FacebookSocialNetwork :: logged in as " + SocialId + " " + SocialName);
        onLoginSuccess(this, new SocialEventArgs { LoginId = SocialId, Type = SocialNetworkType.Facebook });

        // The friend requests start only after success is reported. Their answers may come in
        // either order, and only the friends answer triggers OnGetFriends.
        FB.API("me/friends", HttpMethod.GET, OnFriends);
        FB.API("me/invitable_friends", HttpMethod.GET, OnInvitableFriends);
    }

    private void OnFriends(IGraphResult result)
    {
        // The list is cleared before refilling, so a repeated answer does not duplicate ids, and a
        // failed request leaves it empty.
        friends.Clear();
        foreach (IDictionary<string, object> fields in FriendFields(result))
        {
            // The "id" key exists here because FriendFields yields only entries that contain it.
            friends.Add(fields["id"].ToString());
        }
        OnGetFriends();
    }

    /// <summary>
    /// The id of an invitable friend is the ticket an invite goes to; each is offered selected.
    /// </summary>
    private void OnInvitableFriends(IGraphResult result)
    {
        invitableFriends.Clear();
        foreach (IDictionary<string, object> fields in FriendFields(result))
        {
            object name;
            // A missing name becomes an empty string rather than null.
            fields.TryGetValue("name", out name);
            invitableFriends.Add(new FriendInviteData(true, fields["id"].ToString(), name == null ? string.Empty : name.ToString()));
        }
    }

    /// <summary>The entries with an id in a Graph friend list's "data".</summary>
    private static IEnumerable<IDictionary<string, object>> FriendFields(IGraphResult result)
    {
        object data;
        // A missing or non-list "data" yields nothing, so an error response empties the list it
        // refills.
        if (result.ResultDictionary != null && result.ResultDictionary.TryGetValue("data", out data) && data is List<object>)
        {
            foreach (object friend in (List<object>)data)
            {
                IDictionary<string, object> fields = friend as IDictionary<string, object>;
                // Entries that are not dictionaries, or that have no id, are skipped.
                if (fields != null && fields.ContainsKey("id"))
                {
                    yield return fields;
                }
            }
        }
    }
}
