using System;
using UnityEngine;

namespace LocalPush
{
    /// <summary>
    /// The game's local notices: when the player leaves, a reminder is scheduled for a day later,
    /// its text going round the "notify_N" lines. Starting again drops it (LocalPushManager's
    /// Awake), and turning the general notices off cancels it.
    /// </summary>
    internal class LocalPushController : IPushManager
    {
        private const string NOTIFY_INDEX = "LOCAL_PUSH_NOTIFY_INDEX";
        private const int NOTIFY_COUNT = 20;
        private const int REMIND_AFTER_HOURS = 24;

        private LocalPushManager pushManager;

        private void Awake()
        {
            Instance = this;
            pushManager = gameObject.AddComponent<LocalPushManager>();
        }

        public override void Init()
        {
            if (!FormManager.Instance.AppConfig.Settings.GeneralNotification)
            {
                pushManager.CancelScheduledTasks();
            }
        }

        public void OnApplicationExit()
        {
            if (!FormManager.Instance.AppConfig.Settings.GeneralNotification)
            {
                return;
            }

            int index = PlayerPrefs.GetInt(NOTIFY_INDEX, 0);
            PlayerPrefs.SetInt(NOTIFY_INDEX, (index + 1) % NOTIFY_COUNT);
            PlayerPrefs.Save();

            LocalizationManager localization = LocalizationManager.Instance;
            pushManager.CreateLocalPush(localization.Translate("push_title"), localization.Translate("notify_" + index), DateTime.Now.AddHours(REMIND_AFTER_HOURS));
        }
    }
}
