using Facebook.Unity;
using UnityEngine;
using Xunit;

public class SocialNetworkManagerTests
{
    /// <summary>
    /// A Facebook login, as FacebookConnectFrame starts it, ends in the success callback with the
    /// user's id, and the manager then reports the player logged in.
    /// </summary>
    [Fact]
    public void FacebookLoginReachesTheSuccessCallback()
    {
        EngineLoop.Reset();
        var logger = new UnityLogger();
        ILogger.Instance = logger;
        FB.LogOut();
        var social = new SocialNetworkManager(logger, new FacebookSocialNetwork(logger));
        SocialNetworkManager.Set(social);
        social.Start();

        SocialEventArgs success = null;
        bool failed = false;
        SocialNetworkManager.Instance.Login((sender, e) => success = e, (sender, e) => failed = true);

        Assert.True(EngineLoop.RunUntil(() => success != null || failed, 1));
        Assert.False(failed);
        Assert.Equal(FB.LocalUserId, success.LoginId);
        Assert.True(social.IsLoginned);
        Assert.True(social.ExistFriendPermission());

        social.LogOut();
        Assert.False(social.IsLoginned);
    }
}
