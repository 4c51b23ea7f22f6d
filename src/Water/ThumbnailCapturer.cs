/*
 * Captures the current view as a square texture for level thumbnails. Capture starts a coroutine
 * that waits for the end of the frame, then renders this object's Camera into a temporary 512 by
 * 512 render texture with the background canvas hidden. It reads the pixels into a new Texture2D,
 * puts back the camera's target and size, and passes the texture to the callback. Instance holds
 * whichever object ran Awake last.
 */
using System;
using System.Collections;
using Five;
using UnityEngine;

namespace Water
{
    public class ThumbnailCapturer : MonoBehaviour
    {
        // singleton
        static ThumbnailCapturer instance;
        public static ThumbnailCapturer Instance => instance;

        void Awake()
        {
            instance = this;
        }

        public void Capture(Action<Texture2D> callback)
        {
            StartCoroutine(CaptureCoroutine(callback));
        }

        public Texture2D temp;
        IEnumerator CaptureCoroutine(Action<Texture2D> callback)
        {
            // Waiting for end of frame lets the normal frame finish rendering before the camera is
            // borrowed.
            yield return Wait.ForEndOfFrame;

            Camera cam = GetComponent<Camera>();
            float lastSize = cam.orthographicSize;
            RenderTexture active = RenderTexture.GetTemporary(512, 512);
            RenderTexture.active = active;
            cam.targetTexture = active;
            // For a square target, the vertical half-height is set to the screen's horizontal
            // half-width, so the full width is captured: 1080x1920 with size 5 gives 5 × 0.5625 =
            // 2.8125.
            cam.orthographicSize = lastSize * ((float)Screen.width / Screen.height);
            MainController.Instance.backgroundCanvas.gameObject.SetActive(false);
            GetComponent<Camera>().Render();
            MainController.Instance.backgroundCanvas.gameObject.SetActive(true);
            Texture2D tex = new Texture2D(active.width, active.height, TextureFormat.ARGB32, false);
            tex.ReadPixels(new Rect(0f, 0f, active.width, active.height), 0, 0);
            tex.Apply();
            RenderTexture.active = null;
            cam.targetTexture = null;
            RenderTexture.ReleaseTemporary(active);
            cam.orthographicSize = lastSize;

            // The callback must be non-null, because Invoke on a null delegate throws.
            callback.Invoke(tex);
        }

        void Update()
        {
            if (Input.GetKeyUp(KeyCode.Space))
            {
                // Space stores a capture in temp.
                Capture((tex) => { temp = tex; });
            }
        }
    }
}
