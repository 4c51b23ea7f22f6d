using Facebook.Unity;
using UnityEngine;

namespace Five.Module.Launcher
{
    public class FacebookLauncher : ILauncher
    {
        private float progress = 0;

        public float GetProgress()
        {
            return progress;
        }

        public void Launch(GameObject go)
        {
            if (!FB.IsInitialized)
            {
                FB.Init(InitCallback);
            }
            else
            {
                FB.ActivateApp();
                progress = 1f;
            }
        }

        private void InitCallback()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
            progress = 1f;
        }
    }
}
