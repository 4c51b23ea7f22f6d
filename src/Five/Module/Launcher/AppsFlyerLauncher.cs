using UnityEngine;

namespace Five.Module.Launcher
{
    public class AppsFlyerLauncher : ILauncher
    {
        private static bool isLaunched;
        public static bool IsLaunched
        {
            get
            {
                return isLaunched;
            }
        }

        private string appId;
        private string devKey;

        public AppsFlyerLauncher(string appId, string devKey)
        {
            this.appId = appId;
            this.devKey = devKey;
        }

        public AppsFlyerLauncher SetIsDebug(bool b)
        {
            AppsFlyer.setIsDebug(b);
            return this;
        }

        public AppsFlyerLauncher SetIsSandbox(bool b)
        {
            AppsFlyer.setIsSandbox(b);
            return this;
        }

        public float GetProgress()
        {
            return 1;
        }

        public void Launch(GameObject go)
        {
            if (isLaunched)
            {
                return;
            }

            AppsFlyer.setAppsFlyerKey(devKey);
            AppsFlyer.setAppID(appId);
            AppsFlyer.init(devKey);

            // For Android In-App Purchase Event Validation Callback
            GameObject appsFlyerTrackerCallbacks = new GameObject("AppsFlyerTrackerCallbacks");
            appsFlyerTrackerCallbacks.AddComponent<AppsFlyerTrackerCallbacks>();
            Object.DontDestroyOnLoad(appsFlyerTrackerCallbacks);

            // For Android In-App Purchase Event Validation Callback
            AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");

            isLaunched = true;
        }
    }
}
