/*
 * Builds a conveyor belt from its saved size and speed. Start lays out the body sprite, a belt
 * strip with an outline along the top edge, and a box collider under that strip, then passes the
 * speed to the surface effector. During play, the belt gets its own material instance, which
 * Update scrolls in step with the speed and OnDestroy destroys. Reset, Start and editor data
 * updates all run the same layout.
 */
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water.Items
{
    public class ConveyorStatic : Item
    {
        [System.Serializable]
        public struct Data
        {
            public Vector2 size;
            public float speed;
        }

        private Material beltMaterial;
        private Vector2 offset;

        public SpriteRenderer spriteRenderer;
        public BoxCollider2D boxCollider;
        public SurfaceEffector2D effector;

        public MeshRenderer beltMeshRenderer;
        public SpriteRenderer outlineSpriteRenderer;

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
            if (beltMeshRenderer == null)
            {
                return;
            }
            if (outlineSpriteRenderer == null)
            {
                return;
            }

            // Layout stops when the object belongs to no named scene, such as a prefab asset, so
            // only scene instances are laid out.
            Scene scene = gameObject.scene;
            if (string.IsNullOrEmpty(scene.name))
            {
                return;
            }

            // The belt strip and its outline have fixed heights, and the outline is slightly
            // taller than the belt.
            float beltHeight = 0.165f;
            float outlineHeight = 0.169f;

            spriteRenderer.size = data.size;

            // The collider covers only the body below the belt: its height shrinks by the belt
            // height and it moves down by half of that. For example, a size of (4, 1) gives a 4 by
            // 0.835 collider centred 0.0825 lower.
            boxCollider.size = data.size - (Vector2.up * beltHeight);
            boxCollider.offset = new Vector2(0, -beltHeight * 0.5f);

            beltMeshRenderer.transform.localScale = new Vector2(data.size.x, beltHeight);
            outlineSpriteRenderer.size = new Vector2(data.size.x, outlineHeight);

            Transform outlineSpriteRendererTransform = outlineSpriteRenderer.transform;
            // This is the centre of the top strip: half the height minus half the belt height. For
            // a height of 1, that is 0.5 - 0.0825 = 0.4175.
            Vector3 position = new Vector2(0, data.size.y * 0.5f - (beltHeight * 0.5f));
            beltMeshRenderer.transform.localPosition = position;
            outlineSpriteRendererTransform.localPosition = position;

            if (Application.isPlaying)
            {
                // Reading material gives the renderer its own copy, which is stored so Update can
                // scroll it and OnDestroy can free it. This happens only while playing.
                beltMeshRenderer.material = beltMaterial = beltMeshRenderer.material;
                // The texture repeats once per 0.255 units of width, so a width of 2.55 tiles it
                // 10 times.
                beltMaterial.mainTextureScale = new Vector2(data.size.x / 0.255f, 1f);
            }

            beltMeshRenderer.sortingLayerName = "Obstacles";
            beltMeshRenderer.sortingOrder = 1;

            effector.speed = data.speed;
        }

        void OnDestroy()
        {
            if (beltMaterial != null)
            {
                Destroy(beltMaterial);
                beltMaterial = null;
            }
        }

        void Update()
        {
            if (beltMaterial != null)
            {
                // The offset moves against the speed at the same 0.255 units per repeat, so a
                // speed of 0.51 shifts it by -2 per second.
                Vector2 off = -(Vector2.right * data.speed / 0.255f) * Time.deltaTime;
                offset += off;
                // Wrapping by one whole repeat keeps offset.x near the 0 to 1 range without
                // visibly changing the texture.
                if (off.x < 0 && offset.x < 0)
                {
                    offset += new Vector2(1, 0);
                }
                if (off.x > 0 && offset.x > 1)
                {
                    offset -= new Vector2(1, 0);
                }
                beltMaterial.mainTextureOffset = offset;
            }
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
