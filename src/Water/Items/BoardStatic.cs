/*
 * Sizes a board item from its saved data. Start copies data.size into both the sprite renderer and
 * the box collider, and returns early if either reference is missing. Reset and editor data
 * updates rerun that same layout, and Deserialize and Serialize convert the size to and from JSON.
 */
using Five;
using UnityEngine;

namespace Water.Items
{
    public class BoardStatic : Item
    {
        [System.Serializable]
        public struct Data
        {
            public Vector2 size;
        }

        public SpriteRenderer spriteRenderer;
        public BoxCollider2D boxCollider;

        public Data data;

        void Reset()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            boxCollider = GetComponent<BoxCollider2D>();

            Start();
        }

        void Start()
        {
            if (spriteRenderer == null)
            {
                return;
            }
            if (boxCollider == null)
            {
                return;
            }

            spriteRenderer.size = data.size;
            boxCollider.size = data.size;
        }

        public override void OnDataUpdatedInEditor()
        {
            Start();
        }

        public override void Deserialize(string data)
        {
            this.data = JsonUtility.FromJson<Data>(data);
        }

        public override string Serialize()
        {
            return JsonUtility.ToJson(data);
        }
    }
}
