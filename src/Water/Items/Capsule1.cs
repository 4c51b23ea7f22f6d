/*
 * Capsule item whose length comes from saved data. Start sets the rigidbody mass to 0.2 per unit
 * of length and stretches the sprite and collider to that length while keeping the sprite's
 * current width. For example, a length of 5 gives a mass of 1 and a size of (width, 5).
 */
using Five;
using UnityEngine;

namespace Water.Items
{
    public class Capsule1 : Item, ICustomData
    {
        [System.Serializable]
        public struct Data
        {
            public float length;
            public string customData;
        }

        public Rigidbody2D rb;
        public SpriteRenderer spriteRenderer;
        public CapsuleCollider2D capsuleCollider;

        public Data data;

        public override void OnDataUpdatedInEditor()
        {
            Start();
        }

        void Start()
        {
            rb.mass = data.length * 0.2f;
            capsuleCollider.size = spriteRenderer.size = new Vector2(spriteRenderer.size.x, data.length);
        }

        public override void Deserialize(string data)
        {
            // Null or empty input keeps the current length and custom string.
            if (!string.IsNullOrEmpty(data))
            {
                this.data = JsonUtility.FromJson<Data>(data);
            }
        }

        public override string Serialize()
        {
            return JsonUtility.ToJson(data);
        }

        public string GetCustomData()
        {
            return data.customData;
        }
    }
}
