/*
 * Capsule without a rigidbody reference, sized from saved data. Start sets the sprite and collider
 * height to data.length while keeping the sprite's current width, and OnDataUpdatedInEditor reruns
 * Start. Deserialize ignores null or empty input.
 */
using Five;
using UnityEngine;

namespace Water.Items
{
    public class CapsuleStatic1 : Item
    {
        [System.Serializable]
        public struct Data
        {
            public float length;
        }

        public SpriteRenderer spriteRenderer;
        public CapsuleCollider2D capsuleCollider;

        public Data data;

        public override void OnDataUpdatedInEditor()
        {
            Start();
        }

        void Start()
        {
            capsuleCollider.size = spriteRenderer.size = new Vector2(spriteRenderer.size.x, data.length);
        }        

        public override void Deserialize(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                this.data = JsonUtility.FromJson<Data>(data);
            }
        }

        public override string Serialize()
        {
            return JsonUtility.ToJson(data);
        }
    }
}
