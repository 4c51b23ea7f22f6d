using UnityEngine;

namespace Five.Module
{
    public sealed class EzLauncher : MonoBehaviour
    {
        private static EzLauncher instance;

        public static OnProgressDelegate onProgress;

        private static float currentProgress;
        public static float CurrentProgress
        {
            get
            {
                return currentProgress;
            }
        }

        public static float TotalProgress
        {
            get
            {
                return instance.launchers.Length;
            }
        }

        private Launcher.ILauncher[] launchers;
        private bool isCompleted;

        private void Update()
        {
            if (isCompleted)
            {
                return;
            }

            if (launchers != null && launchers.Length > 0)
            {
                float currentProgress = 0;
                for (int i = 0; i < launchers.Length; i++)
                {
                    currentProgress += launchers[i].GetProgress();
                }

                onProgress(currentProgress / launchers.Length);

                EzLauncher.currentProgress = currentProgress;

                isCompleted = currentProgress == launchers.Length;
            }
        }

        public static void Launch(params Launcher.ILauncher[] launchers)
        {
            if(instance == null)
            {
                GameObject go = new GameObject("EzLauncher");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<EzLauncher>();
            }

            instance.isCompleted = false;
            instance.launchers = launchers;

            for (int i = 0; i < launchers.Length; i++)
            {
                launchers[i].Launch(instance.gameObject);
            }
        }

        public delegate void OnProgressDelegate(float progress);
    }
}
