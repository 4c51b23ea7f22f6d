/*
 * Keeps a second camera's orthographic size equal to the CameraEx camera each frame; Crop copies a
 * world-space region of its render texture into a new Texture2D handed to the callback at frame
 * end.
 */
using Five;
using Albeza;
using System;
using System.Collections;
using UnityEngine;

namespace Water
{
    public class LineCamera : Five.SceneSingleton<LineCamera>
    {
        public Camera targetCamera;

        private void Update()
        {
            targetCamera.orthographicSize = Singleton<CameraEx>.Instance.Camera.orthographicSize;
        }

        public void Crop(Bounds bounds, Action<Texture2D> callback)
        {
            StartCoroutine(CropCoroutine(bounds, callback));
        }

        private IEnumerator CropCoroutine(Bounds bounds, Action<Texture2D> callback)
        {
            yield return Wait.ForEndOfFrame;

            // size is the view height in world units and scales both axes; with orthographicSize 5
            // and a 1024-wide texture, a 2-unit-wide bounds gives a 204-pixel-wide result.
            float size = targetCamera.orthographicSize * 2;
            Texture2D result = new Texture2D(
                (int)((bounds.size.x / size) * targetCamera.targetTexture.width),
                (int)((bounds.size.y / size) * targetCamera.targetTexture.height),
                TextureFormat.ARGB32, false);
            result.filterMode = FilterMode.Point;

            // Adding half the view maps world coordinate -size/2 to pixel 0: min.x = -1 with size
            // 10 gives 4/10 of the width.
            float anchorX = bounds.min.x + size * 0.5f;
            float anchorY = bounds.min.y + size * 0.5f;
            Rect rect = new Rect(
                anchorX / size * targetCamera.targetTexture.width,
                anchorY / size * targetCamera.targetTexture.height, result.width, result.height);

            // ReadPixels reads from the active render texture, so targetTexture is made active
            // first.
            RenderTexture.active = targetCamera.targetTexture;
            result.ReadPixels(rect, 0, 0);
            result.Apply();

            callback(result);
        }
    }
}
