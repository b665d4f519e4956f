/*
 * Forwards local-push calls to an Android strategy component that it adds to its own GameObject in
 * Awake. It re-raises that strategy's notification-id event to its own subscribers.
 */
using System;
using UnityEngine;

namespace LocalPush
{
	public class LocalPushManager : MonoBehaviour, ILocalPushStrategy
	{
		public event Action<int> OnNotificationIdLoaded;

		private ILocalPushStrategy _strategy;

		private void Awake()
		{
			_strategy = gameObject.AddComponent<LocalPushStrategy_Android>();

			// Pending and shown notifications are cleared on every Awake, before this component
			// starts listening for ids.
			_strategy.CancelScheduledTasks();
			_strategy.OnNotificationIdLoaded += OnNotificationIdLoadedCallback;
		}

		private void OnNotificationIdLoadedCallback(int notificationid)
		{
			if (OnNotificationIdLoaded != null)
			{
				OnNotificationIdLoaded(notificationid);
			}
		}

		public void CancelScheduledTasks()
		{
			if (_strategy != null)
			{
				_strategy.CancelScheduledTasks();
			}
		}

		public int CreateLocalPush(string alertAction, string alertBody, DateTime fireDate)
		{
			// There is no null check here, so Awake must have run first.
			return _strategy.CreateLocalPush(alertAction, alertBody, fireDate);
		}

		private void DidReceiveRemoteNotification(string result)
		{
			if (result == "success")
				Debug.LogError("Look At Me");
		}
	}
}
