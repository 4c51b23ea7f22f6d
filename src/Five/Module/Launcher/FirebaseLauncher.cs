using Firebase;
using UnityEngine;

namespace Five.Module.Launcher
{
    public class FirebaseLauncher : ILauncher
    {
        private static bool isAvailable;
        public static bool IsAvailable
        {
            get
            {
                return isAvailable;
            }
        }

        private static bool isInitialized;
        public static bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }

        public float GetProgress()
        {
            return isInitialized ? 1f : 0f;
        }

        public void Launch(GameObject go)
        {
            if (isInitialized)
            {
                return;
            }

            FirebaseApp.CheckDependenciesAsync().ContinueWith((task) =>
            {
                isInitialized = true;

                var dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    isAvailable = true;
                }
                else
                {
                    Debug.LogError(string.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                }
            });
        }
    }
}
