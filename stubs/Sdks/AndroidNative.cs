// Stand-in for the Android Native plugin: its singleton, local notifications and Google Play types.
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

    public void HideAllNotifications()
    {
        Debug.Log("AndroidNotificationManager: hide all notifications");
    }
}

public enum GP_ConnectionResultCode
{
    SUCCESS,
    SIGN_IN_REQUIRED,
    NETWORK_ERROR
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;
}

public enum GPConnectionState
{
    STATE_UNCONFIGURED,
    STATE_DISCONNECTED,
    STATE_CONNECTING,
    STATE_CONNECTED
}

public enum GPGameRequestType
{
    TYPE_GIFT = 1,
    TYPE_WISH = 2
}

public class GPGameRequest
{
}
