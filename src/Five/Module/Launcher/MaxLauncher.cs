using System;
using UnityEngine;

namespace Five.Module.Launcher
{
    public class MaxLauncher : ILauncher
    {
        private static bool isLaunched;

        public static bool IsLaunched
        {
            get
            {
                return isLaunched;
            }
        }

        private string sdkKey;
        private Action<MaxSdkBase.SdkConfiguration> onSdkInitialized;

        public MaxLauncher(string sdkKey)
        {
            this.sdkKey = sdkKey;
        }

        public MaxLauncher SetOnSdkInitialized(Action<MaxSdkBase.SdkConfiguration> onSdkInitialized)
        {
            this.onSdkInitialized = onSdkInitialized;
            return this;
        }

        public float GetProgress()
        {
            return 1f;
        }

        public void Launch(GameObject go)
        {
            if (isLaunched)
            {
                return;
            }

            MaxSdkCallbacks.OnSdkInitializedEvent += onSdkInitialized;
            MaxSdkAndroid.SetSdkKey(sdkKey);
            MaxSdkAndroid.InitializeSdk();
            
            isLaunched = true;
        }
    }
}
