using System;

namespace LocalPush
{
    /// <summary>
    /// A platform's local notifications: schedule one, cancel all, and the id of the notification
    /// the app was launched from.
    /// </summary>
    public interface ILocalPushStrategy
    {
        event Action<int> OnNotificationIdLoaded;

        void CancelScheduledTasks();

        /// <summary>
        /// Returns the scheduled notification's id.
        /// </summary>
        int CreateLocalPush(string alertAction, string alertBody, DateTime fireDate);
    }
}
