/*
 * Stops a falling 2D body once it drops below y = -9. Simulation is switched off, the component
 * disables itself, and onDisabled fires. The object is then destroyed, unspawned to the pool, or
 * left where it is, according to the flags.
 */
using UnityEngine;
using UnityEngine.Events;
using Five;

namespace Water
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class Rigidbody2DStopper : MonoBehaviour
    {
        Rigidbody2D rb;

        public bool destroyOnDisabled;
        public bool unSpawnOnDisabled;

        public UnityEvent onDisabled = new UnityEvent();

        /// <summary>
        /// Re-enables simulation on every enable, so a pooled object reused after being stopped
        /// falls again.
        /// </summary>
        void OnEnable()
        {
            rb = GetComponent<Rigidbody2D>();
            rb.simulated = true;
        }

        void OnDestroy()
        {
            onDisabled.RemoveAllListeners();
        }

        void Update()
        {
            if (rb == null)
                return;

            if (enabled == false)
                return;

            if (rb.position.y < -9)
            {
                rb.simulated = false;
                // destroyOnDisabled takes precedence over unSpawnOnDisabled when both are set.
                if (destroyOnDisabled)
                {
                    enabled = false;
                    onDisabled.Invoke();
                    Destroy(gameObject);
                }
                else
                {
                    enabled = false;
                    onDisabled.Invoke();
                    if (unSpawnOnDisabled)
                    {
                        SceneSingleton<Spawner>.Instance.UnSpawn(gameObject);
                    }
                }
            }
        }
    }
}
