/*
 * App-lifetime singleton base. The first instance wins and survives scene loads; later duplicates
 * destroy themselves. Instance looks the object up when it has not been set yet (Awake order between
 * objects is undefined) and creates one only when none exists.
 */
using UnityEngine;

namespace Five
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null || instance == this)
            {
                instance = this as T;
                DontDestroyOnLoad(transform.root.gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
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
