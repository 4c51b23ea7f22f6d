/*
 * Sends any object tagged Drop that enters this trigger back to the Spawner through UnSpawn.
 */
using Five;
using UnityEngine;

namespace Water
{
    public class WaterDestroyer : MonoBehaviour
    {
        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Drop"))
            {
                SceneSingleton<Spawner>.Instance.UnSpawn(collision.gameObject);
            }
        }
    }
}
