// Stand-in for the Android Native plugin: its singleton, local notifications, Google Play billing (answers unpaid) and Google Play games (a local player).
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    // Made on first use on a GameObject of its own.
    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return _instance;
        }
    }
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
    // -1 when the app was not launched from a notification.
    public event Action<int> OnNotificationIdLoaded;

    readonly List<int> scheduled = new List<int>();
    int lastId;

    // The app was started from the launcher, not from a notification.
    public void LocadAppLaunchNotificationId()
    {
        NativeBridge.Post(() =>
        {
            if (OnNotificationIdLoaded != null)
            {
                OnNotificationIdLoaded(-1);
            }
        });
    }

    /// <summary>
    /// Only logs the notification and keeps its id, counting up from 1 each run; nothing appears on
    /// the device, unlike the plugin, which schedules a real Android notification.
    /// </summary>
    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        lastId++;
        scheduled.Add(lastId);
        Debug.Log("AndroidNotificationManager: notification " + lastId + " in " + seconds + " s: " + title + " - " + message);
        return lastId;
    }

    public void CancelAllLocalNotifications()
    {
        Debug.Log("AndroidNotificationManager: cancel " + scheduled.Count + " scheduled notifications");
        scheduled.Clear();
    }

    /// <summary>
    /// Only logs in this stub; the plugin clears the app's notifications from the Android status
    /// bar.
    /// </summary>
    public void HideAllNotifications()
    {
        Debug.Log("AndroidNotificationManager: hide all notifications");
    }
}

public enum GP_ConnectionResultCode
{
    SUCCESS
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;
}

public enum GPConnectionState
{
    STATE_UNCONFIGURED,
    STATE_CONNECTED
}

public enum GPGameRequestType
{
}

public class GPGameRequest
{
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string OriginalJson;
    public string Signature;
}

public class BillingResult
{
    public BillingResult(bool isSuccess, string message, GooglePurchaseTemplate purchase)
    {
        IsSuccess = isSuccess;
        Message = message;
        Purchase = purchase;
    }

    public bool IsSuccess { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }
}

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
    public static event Action<BillingResult> ActionProductPurchased;

    /// <summary>
    /// Only logs: the key is ignored and no billing connection is made, unlike the plugin, which
    /// connects to Google Play billing.
    /// </summary>
    public void Connect(string base64EncodedPublicKey)
    {
        Debug.Log("AndroidInAppPurchaseManager: connect");
    }

    // Nothing is paid here: every purchase answers unpaid.
    public void Purchase(string SKU)
    {
        Debug.Log("AndroidInAppPurchaseManager: purchase " + SKU);
        NativeBridge.Post(() =>
        {
            if (ActionProductPurchased != null)
            {
                ActionProductPurchased(new BillingResult(false, "purchase of " + SKU + " not paid", new GooglePurchaseTemplate { SKU = SKU }));
            }
        });
    }
}

public class GooglePlayerTemplate
{
    public string playerId;
    public string name;
}

public class GooglePlayResult
{
    public bool IsSucceeded;
    public string Message;
}

public class GP_AchievementResult : GooglePlayResult
{
    public string achievementId;
}

public class GP_LeaderboardResult : GooglePlayResult
{
}

public class GooglePlayGiftRequestResult
{
    public bool IsSucceeded;
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;
    public static event Action<GPConnectionState> ActionConnectionStateChanged;
    public static event Action ActionPlayerConnected;

    public static GPConnectionState State { get; private set; }

    // Signs in the same local player each time.
    public void Connect()
    {
        Debug.Log("GooglePlayConnection: connect");
        NativeBridge.Post(() =>
        {
            GooglePlayManager.instance.player = new GooglePlayerTemplate { playerId = "local-player", name = "Local Player" };
            State = GPConnectionState.STATE_CONNECTED;
            if (ActionConnectionStateChanged != null)
            {
                ActionConnectionStateChanged(State);
            }
            if (ActionConnectionResultReceived != null)
            {
                ActionConnectionResultReceived(new GooglePlayConnectionResult { code = GP_ConnectionResultCode.SUCCESS });
            }
            if (ActionPlayerConnected != null)
            {
                ActionPlayerConnected();
            }
        });
    }
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
    public static event Action<GP_AchievementResult> ActionAchievementUpdated;
    public static event Action<GP_LeaderboardResult> ActionScoreSubmited;
    public static event Action<GooglePlayResult> ActionLeaderboardsLoaded;
    public static event Action<GooglePlayGiftRequestResult> ActionSendGiftResultReceived;
    public static event Action<List<GPGameRequest>> ActionPendingGameRequestsDetected;
    public static event Action<List<GPGameRequest>> ActionGameRequestsAccepted;

    // Null until connected.
    public GooglePlayerTemplate player { get; internal set; }

    /// <summary>
    /// Any id is reported unlocked at once, without reaching Google Play games, where the plugin
    /// sends the unlock to the player's account.
    /// </summary>
    public void UnlockAchievementById(string achievementId)
    {
        Debug.Log("GooglePlayManager: unlock achievement " + achievementId);
        AchievementUpdated(achievementId);
    }

    public void SetStepsImmediate(string achievementId, int numsteps)
    {
        Debug.Log("GooglePlayManager: achievement " + achievementId + " steps " + numsteps);
        AchievementUpdated(achievementId);
    }

    void AchievementUpdated(string achievementId)
    {
        NativeBridge.Post(() =>
        {
            if (ActionAchievementUpdated != null)
            {
                ActionAchievementUpdated(new GP_AchievementResult { IsSucceeded = true, Message = "SUCCESS", achievementId = achievementId });
            }
        });
    }

    public void SubmitScoreById(string leaderboardId, long score)
    {
        Debug.Log("GooglePlayManager: score " + score + " to " + leaderboardId);
        NativeBridge.Post(() =>
        {
            if (ActionScoreSubmited != null)
            {
                ActionScoreSubmited(new GP_LeaderboardResult { IsSucceeded = true, Message = "score " + score + " submitted to " + leaderboardId });
            }
        });
    }

    public void LoadLeaderBoards()
    {
        Debug.Log("GooglePlayManager: load leaderboards");
        NativeBridge.Post(() =>
        {
            if (ActionLeaderboardsLoaded != null)
            {
                ActionLeaderboardsLoaded(new GooglePlayResult { IsSucceeded = true, Message = "SUCCESS" });
            }
        });
    }

    /// <summary>
    /// Only logs; no leaderboard screen opens, unlike the plugin, which shows the Google Play UI.
    /// </summary>
    public void ShowLeaderBoardById(string leaderboardId)
    {
        Debug.Log("GooglePlayManager: show leaderboard " + leaderboardId);
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("GooglePlayManager: show achievements");
    }

    /// <summary>
    /// Only logs and raises no event, so no friends list is ever loaded here, unlike the plugin,
    /// which asks Google Play for the player's friends.
    /// </summary>
    public void LoadFriends()
    {
        Debug.Log("GooglePlayManager: load friends");
    }

    public void SendGiftRequest(GPGameRequestType type, int requestLifetimeDays, Texture2D icon, string description, string playload)
    {
        Debug.Log("GooglePlayManager: send " + type + " request for " + requestLifetimeDays + " days: " + description);
        NativeBridge.Post(() =>
        {
            if (ActionSendGiftResultReceived != null)
            {
                ActionSendGiftResultReceived(new GooglePlayGiftRequestResult { IsSucceeded = true });
            }
        });
    }

    // The local player has no requests to accept.
    public void ShowRequestsAccepDialog()
    {
        Debug.Log("GooglePlayManager: show requests");
        NativeBridge.Post(() =>
        {
            if (ActionGameRequestsAccepted != null)
            {
                ActionGameRequestsAccepted(new List<GPGameRequest>());
            }
        });
    }
}
