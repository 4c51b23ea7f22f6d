// Stands in for the UTNotifications plug-in (local notifications): it initialises and records what it is told to schedule.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace UTNotifications
{
    public abstract class Manager
    {
        private static Manager instance;

        internal readonly List<string> scheduled = new List<string>();

        public static Manager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocalManager();
                }
                return instance;
            }
        }

        public bool Initialized { get; protected set; }

        public abstract bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false);

        public abstract void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1);

        public abstract void CancelAllNotifications();

        public abstract void HideAllNotifications();

        private sealed class LocalManager : Manager
        {
            public override bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
            {
                Initialized = true;
                Debug.Log("[Notifications] initialized");
                return true;
            }

            public override void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
            {
                string entry = id + " " + triggerDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " " + title + " | " + text;
                scheduled.Add(entry);
                Debug.Log("[Notifications] scheduled " + entry);
            }

            public override void CancelAllNotifications()
            {
                scheduled.Clear();
                Debug.Log("[Notifications] cancelled all");
            }

            public override void HideAllNotifications()
            {
                Debug.Log("[Notifications] hid all");
            }
        }
    }
}
