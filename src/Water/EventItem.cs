/*
 * A timed event (winter, valentine). Its window is a remote event named by remoteVarsCollection,
 * scheduled from the default start and finish. Progress values are kept in SecurePrefs under
 * "event_<id>_<name>"; reaching targetValue on the main progress completes the event.
 */
using System;
using Five;
using Albeza;

namespace Water
{
    public class EventItem
    {
        public string id;
        public string remoteVarsCollection;
        public float targetValue;
        public long startTimestamp;
        public long finishTimestamp;

        public void SetupRemoteVars()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
            {
                return;
            }

            AlbezaController.Instance.ScheduleRemoteEvent(remoteVarsCollection, startTimestamp, finishTimestamp);
        }

        public float IncrementProgress(string variableName, float progress, bool isMainProgress)
        {
            float value = SecurePrefs.AddFloat(ProgressKey(variableName), progress);

            if (isMainProgress && value >= targetValue)
            {
                Complete();
            }

            return value;
        }

        public float GetProgress(string variableName)
        {
            string key = ProgressKey(variableName);
            if (!SecurePrefs.HasKey(key))
            {
                return 0;
            }

            return SecurePrefs.AddFloat(key, 0);
        }

        public long GetProgressLong(string variableName)
        {
            return SecurePrefs.GetLong(ProgressKey(variableName));
        }

        public void SetProgressLong(string variableName, long value, bool save = false)
        {
            SecurePrefs.SetLong(ProgressKey(variableName), value);

            if (save)
            {
                AlbezaController.Instance.SaveProgress();
            }
        }

        public void Complete()
        {
            SecurePrefs.SetBool(ProgressKey("completed"), true);
        }

        public bool IsCompleted()
        {
            return SecurePrefs.GetBool(ProgressKey("completed"));
        }

        public bool IsEventStarted()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
            {
                return false;
            }

            return AlbezaController.Instance.IsRemoteEventActive(remoteVarsCollection);
        }

        public TimeSpan GetEventDuration()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
            {
                return TimeSpan.Zero;
            }

            return AlbezaController.Instance.GetRemoteEventDuration(remoteVarsCollection);
        }

        private string ProgressKey(string variableName)
        {
            return Events.EventKey(id) + "_" + variableName;
        }
    }
}
