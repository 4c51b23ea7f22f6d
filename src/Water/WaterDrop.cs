/*
 * Keeps a static count of enabled drops and gives each drop a random uniform scale between
 * minScale and maxScale whenever it is enabled.
 */
using UnityEngine;

namespace Water
{
    public class WaterDrop : MonoBehaviour
    {
        static int count;
        public static int Count => count;

        public float minScale = 1f;
        public float maxScale = 1f;

        void OnEnable()
        {
            transform.localScale = Vector3.one * Random.Range(minScale, maxScale);
            
            // Each OnEnable is paired with an OnDisable decrement, so reused drops keep the count
            // right.
            count++;
        }

        void OnDisable()
        {
            count--;
        }
    }
}
