/*
 * Per-scene singleton base. Instance is set when the scene object awakes (the newest one wins, so a
 * reloaded scene takes over while the old one is still tearing down) and cleared when it is destroyed.
 * Nothing is looked up or created.
 */
using UnityEngine;

namespace Five
{
    public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get { return instance; }
        }

        protected virtual void Awake()
        {
            instance = this as T;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
