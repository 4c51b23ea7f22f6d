/*
 * Runs the Valentine promo popup scene. Opening punches the window's scale. Escape, or a
 * successful purchase from the cosmetic bundle, unloads the "EventValentine2019Promo" scene, and a
 * purchase first refreshes the main scene's objects and promo visibility.
 */
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace Water
{
    public class EventValentine2019PromoController : SceneSingleton<EventValentine2019PromoController>
    {
        public RectTransform window;
        public PanelCosmeticPromoBundle promoBundle;

        protected override void Awake()
        {
            base.Awake();
            
            // A failed purchase leaves the popup open; only a success refreshes MainController and
            // closes it.
            promoBundle.onPurchase = (panel, success) =>
            {
                if (success)
                {
                    SceneSingleton<MainController>.Instance.UpdateObjects();
                    SceneSingleton<MainController>.Instance.UpdatePromoVisibility();
                    Close();
                }
            };
        }
        
        private void Start()
        {
            window.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10, 1f).SetEase(Ease.OutBack);
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Close();
            }
        }

        public void Close()
        {
            SceneManager.UnloadSceneAsync("EventValentine2019Promo");
        }
    }
}
