/*
 * Defines the abstract contracts that platform-specific integrations implement: in-app purchasing,
 * system helpers, achievement notices, app rating, video and offer walls, and social networks.
 * Several of them derive from IGameManager and pass an ILogger to its constructor. The purchasing
 * and social-network bases give default bodies that do nothing or return empty, false or null
 * values, so subclasses override only what their platform supports. ISystemHelper also keeps one
 * shared static instance, which the Set method registers.
 */
using System.Collections.Generic;

#region InAppIntegration
/// <summary>
/// Purchase contract with two entry points that take the same point fields: the lobby variant
/// reports a bool result and the location variant returns nothing.
/// </summary>
internal abstract class IInAppPurchasing
{
    public abstract bool BuyFromLobby(
        int pointId
        , int pointPrice
        , int pointBase
        , int pointSumm
        , string pointBonus
        , string pointMaker
        , string pointCurrency
        , string pointName
        , string pointImage
        , string pointType
        , string externPoint
        );

    public abstract void BuyFromLocation(
        int pointId
        , int pointPrice
        , int pointBase
        , int pointSumm
        , string pointBonus
        , string pointMaker
        , string pointCurrency
        , string pointName
        , string pointImage
        , string pointType
        , string externPoint
        );

    public abstract void ShowCurrencyForm(string pointType);

    public virtual void Start() { }

    /// <summary>
    /// The default price, currency and formatted-price lookups return an empty string, so callers
    /// get "" from subclasses that don't override them.
    /// </summary>
    public virtual string GetPrice(
        int pointId
        , string pointType
        , string pointCurrency
        )
    { return string.Empty; }

    public virtual string GetCurrency(
        int pointId
        , string pointType
        , string pointCurrency
        )
    { return string.Empty; }

    public virtual string GetPriceFormatted(
        int pointId
        , string pointType
        , string pointCurrency
        )
    { return string.Empty; }
}
#endregion

#region SystemHelper
internal abstract class ISystemHelper : IGameManager
{
    public abstract int GetLanguageCode();

    public abstract void KeepForeground(bool keep);

    public abstract void AddShortcut();

    /// <summary>
    /// Instance stays null until Set is called, so callers that read Instance before registration
    /// get null.
    /// </summary>
    private static ISystemHelper instance = null;
    public static ISystemHelper Instance { get { return instance;  } }
    /// <summary>
    /// Set replaces any earlier instance without a check, and passing null clears it.
    /// </summary>
    public static void Set(ISystemHelper theInstance) { ISystemHelper.instance = theInstance; }

    public ISystemHelper(ILogger logger) : base(logger) { }
}
#endregion

#region Achievement

internal abstract class IAchievementNotifier : IGameManager
{
    public abstract void Send(int achieveId
        , string achieveTitle
        , string achieveText
        , bool achievePublic
        , bool achieveAgain);


    public IAchievementNotifier(ILogger logger) : base(logger) { }
}
#endregion

#region RateAppManager

internal abstract class IRateAppManager : IGameManager
{
    public abstract void Vote();
    public IRateAppManager(ILogger logger) : base(logger) { }
}
#endregion

#region Fyber

internal abstract class IFyberIntegration : IGameManager
{
    /// <summary>
    /// Nothing in this base class assigns this field, so only derived classes can fill it, for
    /// example from Initialize.
    /// </summary>
    protected string loginId;

    public abstract void DisplayVideoOffer();
    public abstract void StartPlayingVideoOffer();
    public abstract void DisplayOffer();

    public abstract void Initialize(string loginId);

    public IFyberIntegration(ILogger logger) : base(logger) { }
}

#endregion

#region SocialNetwork

/// <summary>
/// Passed to the login callbacks, carrying the login id, the network type and, on failure, an error
/// text.
/// </summary>
internal class SocialEventArgs : System.EventArgs
{
    public string LoginId;

    public SocialNetworkType Type;

    public string Error;
}


internal abstract class ISocialNetwork
{
    public string SocialName { get; protected set; }
    public string SocialId { get; protected set; }
    public string SocialAvatar { get; protected set; }

    /// <summary>
    /// Login stores these callbacks and they are protected, so a subclass can invoke them when its
    /// own login attempt finishes.
    /// </summary>
    protected System.EventHandler<SocialEventArgs> onLoginSuccess;
    protected System.EventHandler<SocialEventArgs> onLoginFailure;
    public event System.Action onGetFriends;
    /// <summary>
    /// The null check skips the call when nobody has subscribed, which would otherwise throw a
    /// NullReferenceException.
    /// </summary>
    protected void OnGetFriends()
    {
        if (onGetFriends != null)
        {
            onGetFriends();
        }
    }

    public virtual bool IsLoginned { get { return false; } }
    public virtual List<FriendInviteData> GetInvitableFriends()
    { return new List<FriendInviteData>(); }

    public virtual void Start() { }
    public virtual void Login(
        System.EventHandler<SocialEventArgs> onSuccess
        , System.EventHandler<SocialEventArgs> onFailure
        )
    {
        // The base Login only records the callbacks and overwrites any earlier pair; it neither
        // logs in nor invokes them.
        onLoginSuccess = onSuccess;
        onLoginFailure = onFailure;
    }
    public virtual void LogOut() { }

    /// <summary>
    /// The default returns null, unlike GetInvitableFriends, which returns an empty list, so
    /// callers must handle both.
    /// </summary>
    public virtual List<string> GetFriends() { return null; }
    public virtual bool IsFriend(string id) { return false; }

    public virtual bool ExistFriendPermission() { return false; }

    public virtual void Invite(
        string message
        , List<string> to
        , System.Action<List<string>> result
        ) {
    }

    public virtual void Notice(
    string notifyParam
    , string externMod
    )
    { }

    /// <summary>
    /// Public is the one member here that every social-network subclass must implement.
    /// </summary>
    public abstract void Public(
        string publicParam
        , string publicText
        , string externMod
        );
}

#endregion
