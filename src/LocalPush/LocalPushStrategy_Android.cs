/*
 * Wraps the AndroidNotificationManager singleton. Start subscribes to its id event and asks it to
 * load the notification id the app was launched from. Only non-negative ids are passed on.
 */
using System;
using UnityEngine;

namespace LocalPush
{
	public class LocalPushStrategy_Android : MonoBehaviour, ILocalPushStrategy
	{
		public event Action<int> OnNotificationIdLoaded;

		private void Start()
		{
			SA_Singleton<AndroidNotificationManager>.instance.OnNotificationIdLoaded += OnNotification;
			SA_Singleton<AndroidNotificationManager>.instance.LocadAppLaunchNotificationId();
		}

		public void CancelScheduledTasks()
		{
			SA_Singleton<AndroidNotificationManager>.instance.CancelAllLocalNotifications();
			SA_Singleton<AndroidNotificationManager>.instance.HideAllNotifications();
		}

		public int CreateLocalPush(string alertAction, string alertBody, DateTime fireDate)
		{
			// The delay is measured from local now. For example, a fireDate 90.7 seconds ahead
			// schedules 90 seconds, because the cast truncates.
			TimeSpan timeSpan = fireDate - DateTime.Now;

			return SA_Singleton<AndroidNotificationManager>.instance.ScheduleLocalNotification(alertAction, alertBody, (int)timeSpan.TotalSeconds);
		}

		private void OnNotification(int id)
		{
			if (id < 0)
			{
				return;
			}

			if (OnNotificationIdLoaded != null)
			{
				OnNotificationIdLoaded(id);
			}
		}
	}
}
