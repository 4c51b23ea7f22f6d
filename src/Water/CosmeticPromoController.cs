/*
 * Runs a promo popup scene for one cosmetic. The static id and iapId must be set before the scene
 * loads, because Awake copies them into the bundle panel. A successful purchase refreshes the main
 * screen's objects and promo visibility, then unloads the scene. Escape or Close also unloads it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
    public class CosmeticPromoController : Five.SceneSingleton<CosmeticPromoController>
    {

        public static CosmeticItem cosmeticItem;
        public static string id;
        public static string iapId;

        public RectTransform window;
        public PanelCosmeticPromoBundle promoBundle;

        override protected void Awake()
        {
            base.Awake();
            // Awake reads these statics only once, so changing them after the scene has loaded
            // does not reach the panel.
            promoBundle.id = id;
            promoBundle.iapId = iapId;
            promoBundle.onPurchase = (panel, success) =>
            {
                if (success)
                {
                    MainController.Instance.UpdateObjects();
                    MainController.Instance.UpdatePromoVisibility();
                    Close();
                }
            };
        }

        private void Start()
        {
            window.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10, 1).SetEase(Ease.OutBack);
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
            SceneManager.UnloadSceneAsync("CosmeticPromo");
        }
    }

}
