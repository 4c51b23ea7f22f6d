/*
 * Turns water drops that hit it into ice. Each active drop that collides is replaced by a spawned
 * ice object at the same position and scale, placed under the freeze items' shared ice container,
 * and a random sound may play. All instances share one tint color and one sound timestamp.
 */
using Five;
using Albeza;
using UnityEngine;

namespace Water
{
    public class Ice : MonoBehaviour
    {
        public static Color color;

        public SpriteRenderer spriteRenderer;

        public AudioSource audioSource;
        public AudioClip[] audioClips;

        void OnEnable()
        {
            // This keeps the shared color but forces the alpha to 0.7.
            spriteRenderer.color = new Color(color.r, color.g, color.b, 0.7f);
        }

        protected virtual void OnCollisionEnter2D(Collision2D coll)
        {
            if (coll.gameObject.CompareTag("Drop") && coll.gameObject.activeSelf)
            {
                GameObject ice = SceneSingleton<Spawner>.Instance.Spawn("ice");
                ice.transform.SetParent(Items.FreezeItem.IceContainer);
                ice.transform.position = coll.transform.position;
                ice.transform.localScale = coll.transform.localScale;

                SceneSingleton<Spawner>.Instance.UnSpawn(coll.gameObject);

                // Sound is throttled across all instances to at most one play per 0.1 seconds, and
                // is skipped entirely when sound effects are muted.
                if (!Singleton<AlbezaController>.Instance.IsSFXMuted && Time.time - lastSfxTime > 0.1f)
                {
                    audioSource.clip = audioClips[Random.Range(0, audioClips.Length)];
                    audioSource.Play();

                    lastSfxTime = Time.time;
                }
            }
        }

        private static float lastSfxTime = -10f;
    }
}
