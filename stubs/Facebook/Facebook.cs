// Stands in for the Facebook SDK (Facebook.Unity): Init succeeds at once; app events are logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class AppEventName
    {
        public const string AchievedLevel = "AchievedLevel";
    }

    public static class AppEventParameterName
    {
        public const string Level = "Level";
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Debug.Log("[Facebook] Init");
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook] ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string values = parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Debug.Log("[Facebook] LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + values);
        }
    }
}
