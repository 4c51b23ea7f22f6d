/*
 * A drawn line body pooled through the scene Spawner: Init resets its pose and motion for reuse,
 * colliders holds its BoxCollider2D pieces, and ClearColliders returns them to the Spawner before
 * the line itself goes back.
 */
using UnityEngine;

namespace Water
{
    public class Line : MonoBehaviour
    {
        public Rigidbody2D rb;
        public LineRenderer lineRenderer;

        /// <summary>
        /// Pieces are returned and the list emptied only when a Spawner exists.
        /// </summary>
        public System.Collections.Generic.List<BoxCollider2D> colliders = new System.Collections.Generic.List<BoxCollider2D>(50);

        private void Start()
        {
            lineRenderer.sortingLayerName = "Line";
        }

        public void Init()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = 0;
        }

        public void ClearColliders()
        {
            if (Five.SceneSingleton<Five.Spawner>.Instance != null)
            {
                for (int i = 0; i < colliders.Count; i++)
                {
                    Five.SceneSingleton<Five.Spawner>.Instance.UnSpawn(colliders[i].gameObject);
                }
                colliders.Clear();
            }
        }

        private void OnDisable()
        {
            // Colliders or child objects still present when the line is disabled are reported as
            // an error.
            if (colliders.Count > 0 || transform.childCount > 0)
            {
                Debug.LogError("ClearColliders must be called before destroying lines");
            }
            lineRenderer.positionCount = 0;
        }

        private void Update()
        {
            // A line falling below y = -20 returns its colliders, then itself, to the Spawner.
            if (rb.position.y < -20)
            {
                ClearColliders();
                Five.SceneSingleton<Five.Spawner>.Instance.UnSpawn(gameObject);
            }
        }
    }
}
