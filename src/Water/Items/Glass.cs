/*
 * Cup item that tracks contact with water. Each frame until it smiles, Update tests every child
 * circle trigger against the water layer and records the triggers that touch. The face turns
 * excited on contact and happy once every trigger touches, unless the saved data turns either
 * behaviour off. Smiling restarts the particle object, plays a sound and a haptic pulse, and stops
 * the check until ResetState. Unless disabled in the data, Start applies the equipped cosmetic
 * glass sprites and color.
 */
using System.Collections.Generic;
using Five;
using Albeza;
using UnityEngine;

namespace Water.Items
{
    public class Glass : Item
    {
        [System.Serializable]
        public struct Data
        {
            public bool manualSmile;
            public bool manualExcited;
            public bool disableTheme;
        }

        /// <summary>
        /// This holds only the triggers touching water this frame, and every value stored is true.
        /// Its count drives Volume and the smile check.
        /// </summary>
        private Dictionary<CircleCollider2D, bool> statusDict;
        /// <summary>
        /// This is a reused buffer for overlap results; only the number of hits is read.
        /// </summary>
        private Collider2D[] colliders;
        private bool isSmiling;

        public Rigidbody2D rb;
        public CircleCollider2D[] triggers;
        public LayerMask waterLayerMask;
        public GameObject particle;

        public SpriteRenderer glass;

        [Header("Faces")]
        public SpriteRenderer face;
        public Sprite faceSad;
        public Sprite faceExcited;
        public Sprite faceHappy;

        [Header("Sounds")]
        public AudioClip soundSmile;

        public Data data;

        public bool IsSmiling => isSmiling;
        /// <summary>
        /// This is derived from the shown sprite, so it also reflects ForceExcited and UpdateTheme.
        /// </summary>
        public bool IsExcited => face.sprite == faceExcited;

        /// <summary>
        /// This is the fraction of triggers touching water, capped at 1; for example, 3 of 4
        /// triggers gives 0.75. It depends on statusDict, which is created in Start.
        /// </summary>
        public float Volume => Mathf.Min(1f, (float)statusDict.Count / (float)triggers.Length);

        void Reset()
        {
            rb = GetComponent<Rigidbody2D>();
            glass = GetComponent<SpriteRenderer>();
            triggers = GetComponentsInChildren<CircleCollider2D>();
            // These lookups expect child objects named Face and Particle.
            face = transform.Find("Face").GetComponent<SpriteRenderer>();
            particle = transform.Find("Particle").gameObject;
            
            waterLayerMask = LayerMask.GetMask("Water");
        }

        void Start()
        {
            statusDict = new Dictionary<CircleCollider2D, bool>(triggers.Length);
            colliders = new Collider2D[10];

            if (!data.disableTheme)
            {
                UpdateTheme();
            }

            // The theme is applied before the reset, so the face starts on the themed sad sprite.
            ResetState();
        }

        void Update()
        {
            if (isSmiling)
            {
                return;
            }

            // The set is rebuilt every frame, so a trigger that loses contact with water stops
            // counting.
            statusDict.Clear();

            // Check triggers that come in contact with water
            for (int i = 0; i < triggers.Length; i++)
            {
                int n = triggers[i].OverlapCollider(new ContactFilter2D
                {
                    layerMask = waterLayerMask,
                    useLayerMask = true
                }, colliders);

                if (n > 0)
                {
                    statusDict[triggers[i]] = true;

                    if (!data.manualExcited) //  Don't let the others override the exicted face
                    {
                        face.sprite = faceExcited;
                    }
                }
            }

            // With manualSmile set, only an outside call to ForceSmile makes the glass smile. With
            // 4 triggers, the automatic smile comes on the first frame all 4 overlap water.
            if (!data.manualSmile && statusDict.Count >= triggers.Length)
            {
                ForceSmile();
            }
        }

        /// <summary>
        /// This puts the glass back to the sad face with particles off and resumes the per-frame
        /// water check.
        /// </summary>
        public void ResetState()
        {
            face.sprite = faceSad;
            particle.gameObject.SetActive(false);
            isSmiling = false;
        }

        public void ForceExcited()
        {
            face.sprite = faceExcited;
            particle.gameObject.SetActive(false);
        }

        public void ForceSmile()
        {
            face.sprite = faceHappy;
            SpawnParticles();

            // Setting isSmiling ends Update's water check from the next frame on.
            isSmiling = true;

            Singleton<AudioManager>.Instance.Play(soundSmile);
            Singleton<AlbezaController>.Instance.TriggerTaptic(2);
        }

        public void FillWithWater()
        {
            // This spawns one drop at each trigger's position under the pipe's water container.
            for (int i = 0; i < triggers.Length; i++)
            {
                GameObject drop = SceneSingleton<Spawner>.Instance.Spawn("drop");
                drop.transform.parent = Pipe.WaterContainer;
                drop.transform.position = triggers[i].transform.position;
            }
        }

        public void SpawnParticles()
        {
            // Turning the particle object off and then on restarts it even if it was already
            // active.
            particle.gameObject.SetActive(false);
            particle.gameObject.SetActive(true);
        }

        public void UpdateTheme()
        {
            // This remembers which expression is showing so the same one is restored with the new
            // sprites; for example, an excited face stays excited after the theme swap.
            int faceIndex = 0; // 0:sad, 1:excited, 2:happy

            if (face.sprite == faceExcited)
            {
                faceIndex = 1;
            }
            if (face.sprite == faceHappy)
            {
                faceIndex = 2;
            }

            CosmeticGlass sampleGlass = Cosmetics.GetUsedGlass();

            glass.sprite = sampleGlass.LoadGlassSprite();
            glass.color = sampleGlass.color;
            faceSad = sampleGlass.LoadFaceSadSprite();
            faceExcited = sampleGlass.LoadFaceExcitedSprite();
            faceHappy = sampleGlass.LoadFaceHappySprite();

            switch (faceIndex)
            {
                case 0: face.sprite = faceSad; break;
                case 1: face.sprite = faceExcited; break;
                case 2: face.sprite = faceHappy; break;
            }
        }

        public override void Deserialize(string data)
        {
            // Null or empty input keeps the current flags.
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
