/*
 * Base class for items that freeze water. On every collision it raises onContact with the other
 * object. If that object is an active Drop, it replaces the drop with a spawned ice object at the
 * same position and scale, placed under one ice container shared by all freeze items. ClearIces
 * unspawns everything in that container.
 */
using Five;
using UnityEngine;
using UnityEngine.Events;

namespace Water.Items
{
    public class FreezeItem : Item
    {
        private static Transform iceContainer;

        public static Transform IceContainer => iceContainer;

        public static void ClearIces()
        {
            if (iceContainer == null)
            {
                return;
            }

            while (iceContainer.childCount > 0)
            {
                Transform tr = iceContainer.GetChild(0);
                // Detaching the child before UnSpawn lowers childCount at once, so the loop always
                // moves on to the next child.
                tr.SetParent(null); // Remove immediately

                SceneSingleton<Spawner>.Instance.UnSpawn(tr.gameObject);
            }
        }

        public class OnContactEvent : UnityEvent<GameObject>
        {
        }

        public OnContactEvent onContact = new OnContactEvent();

        void Awake()
        {
            // The first FreezeItem to wake creates the container and later ones reuse it. Once it
            // is destroyed it compares equal to null, so the next Awake makes a new one.
            if (iceContainer == null)
            {
                iceContainer = new GameObject("Ice Container").transform;
            }
        }

        protected virtual void OnCollisionEnter2D(Collision2D coll)
        {
            onContact.Invoke(coll.gameObject);

            if (coll.gameObject.CompareTag("Drop") && coll.gameObject.activeSelf)
            {
                GameObject ice = SceneSingleton<Spawner>.Instance.Spawn("ice");
                ice.transform.SetParent(iceContainer);
                ice.transform.position = coll.transform.position;
                ice.transform.localScale = coll.transform.localScale;

                SceneSingleton<Spawner>.Instance.UnSpawn(coll.gameObject);
            }
        }
    }
}
