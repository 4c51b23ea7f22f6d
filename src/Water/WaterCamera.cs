/*
 * Each frame, copies the main CameraEx orthographic size onto targetCamera and scales the water
 * renderer to fill that view; SetColor tints the water material.
 */
using Five;
using Albeza;
using UnityEngine;

namespace Water
{
    public class WaterCamera : SceneSingleton<WaterCamera>
    {
        Material waterMaterial;

        public Camera targetCamera;
        public Transform waterRenderer;

        void Start()
        {
            Init();
        }

        /// <summary>
        /// Lazy setup, so SetColor works even if it runs before Start.
        /// </summary>
        void Init()
        {
            if (waterMaterial == null)
            {
                var renderer = waterRenderer.GetComponent<MeshRenderer>();
                renderer.sortingLayerName = "Water";
                waterMaterial = renderer.material;
            }
        }

        void Update()
        {
            targetCamera.orthographicSize = Singleton<CameraEx>.Instance.Camera.orthographicSize;
            // Scale equals twice the half-height, the full view height: size 5 gives 10.
            waterRenderer.transform.localScale = Vector3.one * targetCamera.orthographicSize * 2f;
        }

        public void SetColor(Color color)
        {
            Init();

            waterMaterial.color = color;
        }
    }
}
