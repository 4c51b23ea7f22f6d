using System;
using UnityEngine;

namespace Five.Module.Launcher
{
    public class SwrveLauncher : ILauncher
    {
        private static bool isLaunched;
        public static bool IsLaunched
        {
            get
            {
                return isLaunched;
            }
        }

        public static bool IsSDKInitialized
        {
            get
            {
                return isLaunched && SwrveComponent.Instance != null && SwrveComponent.Instance.SDK != null && SwrveComponent.Instance.SDK.Initialised;
            }
        }

        private int appId;
        private string apiKey;
        private SwrveUnity.SwrveConfig config;
        private SwrveUnity.ISwrvePushNotificationListener pushNotificationListener;
        private Action resourcesUpdatedCallback;

        public SwrveLauncher(int appId, string apiKey, SwrveUnity.SwrveConfig config = null, SwrveUnity.ISwrvePushNotificationListener pushNotificationListener = null, Action resourcesUpdatedCallback  = null)
        {
            this.appId = appId;
            this.apiKey = apiKey;
            this.config = config;
            this.pushNotificationListener = pushNotificationListener;
            this.resourcesUpdatedCallback = resourcesUpdatedCallback;
        }

        public float GetProgress()
        {
            return 1f;
        }

        public void Launch(GameObject go)
        {
            if (IsSDKInitialized)
            {
                return;
            }

            go.AddComponent<SwrveComponent>();
            SwrveComponent.Instance.Init(appId, apiKey, config);

            if (pushNotificationListener != null)
            {
                SwrveComponent.Instance.SDK.PushNotificationListener = pushNotificationListener;
            }

            if (resourcesUpdatedCallback != null)
            {
                SwrveComponent.Instance.SDK.ResourcesUpdatedCallback += resourcesUpdatedCallback;
            }
            isLaunched = true;
        }
    }
}
