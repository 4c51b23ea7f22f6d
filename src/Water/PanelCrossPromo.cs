/*
 * Places the ad SDK's cross-promotion thumbnail over this RectTransform's area on screen and keeps
 * it aligned as the rect moves. The thumbnail is preloaded and shown once for all instances, on
 * the first frame the ads controller is ready, GDPR consent is confirmed where it applies, and ad
 * preloading is allowed. The static flag and the last rect are shared by every panel. After that,
 * the thumbnail is re-shown whenever the screen rect changes or this instance has not shown it
 * since being enabled. Disabling hides the thumbnail and refreshes it, and players who removed ads
 * get the panel switched off.
 */
using Albeza;
using Albeza.UI;
using UnityEngine;

namespace Water
{
    [RequireComponent(typeof(RectTransform))]
    public class PanelCrossPromo : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance; it is set once the thumbnail has been preloaded and is never
        /// reset.
        /// </summary>
        private static bool initialized = false;
        /// <summary>
        /// The last screen rect sent to the thumbnail by any instance, compared each frame to
        /// detect movement.
        /// </summary>
        private static Rect lastRect;
        private RectTransform rectTransform;

        /// <summary>
        /// A per-instance flag, so a freshly enabled panel pushes its own rect even when it matches
        /// lastRect.
        /// </summary>
        private bool localInitialized = false;

        public RectTransform frame;
        public RectTransform placeholder;


        private void Awake()
        {
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            frame.gameObject.SetActive(false);
            placeholder.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // no adds for paid users
            if (AlbezaController.IsReady && AlbezaController.Instance.HasRemoveAds)
            {
                gameObject.SetActive(false);
                return;
            }

            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();
        }

        private void OnDisable()
        {
            if (initialized)
            {
                Albeza.UI.CrossPromo.Thumbnail.Hide();

                // refresh if ready
                if (AlbezaController.IsReady && AlbezaController.Instance.IsAllowedToPreloadAds)
                    CrossPromo.Thumbnail.Refresh();
            }

            localInitialized = false;
        }

        private void Update()
        {
            // A zero horizontal scale counts as hidden, so the thumbnail is neither initialized
            // nor moved.
            if (transform.localScale.x == 0)
                return;

            if (AlbezaController.IsReady)
            {
                // no adds for paid users
                if (AlbezaController.Instance.HasRemoveAds)
                {
                    gameObject.SetActive(false);
                    return;
                }

                Rect screenRect = RectToScreenSpace();

                // force thumbnail if gdpr consent is confirmed
                if (initialized == false)
                {
                    bool prompt = true;

                    // wait for gdpr consent response if gdpr is applicable
                    if (AlbezaController.Instance.IsGDPRApplicable && !AlbezaController.Instance.IsGDPRConsentConfirmed)
                        prompt = false;

                    if (!AlbezaController.Instance.IsAllowedToPreloadAds)
                        prompt = false;

                    if (prompt)
                    {
                        CrossPromo.Thumbnail.Preload(false);
                        initialized = true;

                        ForceShow(screenRect);
                        Debug.Log("Cross Promo initialized");
                    }
                }

                if (initialized)
                {
                    // Exact float comparison: any change in position or size, or the first frame
                    // after enabling, re-sends the rect.
                    if (screenRect.x != lastRect.x || screenRect.y != lastRect.y ||
                        screenRect.width != lastRect.width || screenRect.height != lastRect.height ||
                        localInitialized == false)
                    {
                        ForceShow(screenRect);
                        Debug.Log("Cross Promo adjusted");
                        localInitialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// Converts pixels to fractions of the screen, e.g. x 440 on a 1080-wide screen becomes
        /// about 0.407. It passes the negated z rotation and records the rect for change detection.
        /// </summary>
        private void ForceShow(Rect rect)
        {
            CrossPromo.Thumbnail.Show(rect.x / Screen.width,
                              rect.y / Screen.height,
                              rect.width / Screen.width,
                              rect.height / Screen.height,
                              -transform.rotation.eulerAngles.z);
            lastRect = rect;
        }

        /// <summary>
        /// Treats transform.position as screen pixels and builds a rect with a top-left origin. Y
        /// is flipped from Unity's bottom-left origin, the size is scaled by lossyScale, and the
        /// pivot offset moves the corner to the top-left. Example: screen height 1920, position
        /// (540, 960), size 200x100 and pivot (0.5, 0.5) give x 440, y 910.
        /// </summary>
        public Rect RectToScreenSpace()
        {
            Vector2 size = Vector2.Scale(rectTransform.rect.size, transform.lossyScale);
            Rect rect = new Rect(transform.position.x, (Screen.height - transform.position.y), size.x, size.y);
            rect.x -= (rectTransform.pivot.x * size.x);
            rect.y -= ((1.0f - rectTransform.pivot.y) * size.y);
            return rect;
        }
    }
}
