/*
 * No-op strategy: cancelling does nothing, scheduling returns -1 instead of an id, and the event
 * is never raised.
 */
using System;
using UnityEngine;

namespace LocalPush
{
	public class LocalPushStrategy_Dummy : MonoBehaviour, ILocalPushStrategy
	{
		public event Action<int> OnNotificationIdLoaded;

		public void CancelScheduledTasks()
		{
		}

		public int CreateLocalPush(string alertAction, string alertBody, DateTime fireDate)
		{
			return -1;
		}
	}
}
