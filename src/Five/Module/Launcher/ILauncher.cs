using UnityEngine;

namespace Five.Module.Launcher
{
    public interface ILauncher
    {
        float GetProgress();
        void Launch(GameObject go);
    }
}
