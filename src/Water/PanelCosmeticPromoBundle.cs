/*
 * Shows a promotional bundle made of one water colour, one glass with its face, and one pencil
 * that share the same id, along with a store price and a countdown. Init resolves the item of
 * cosmeticType once. Start fills the images from all three cosmetic kinds and sets the title from
 * that item. The price text shows a loading string until the IAP manager reports ready, and Update
 * swaps in the real price on the first frame it does. The public UpdateVisibility shows the panel
 * only while the promo runs and the item is unowned, and Purchase reports its outcome through
 * onPurchase.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
    using TMPro;
    using UnityEngine.Events;

    public class PanelCosmeticPromoBundle : MonoBehaviour
    {
        /// <summary>
        /// Mirrors whether the IAP manager was ready; Update uses its change from false to true to
        /// fill the price exactly once.
        /// </summary>
        protected bool isInitialized = false;
        /// <summary>
        /// The item of cosmeticType that supplies the title, the promo countdown and the visibility
        /// check; it stays null until Init finds it.
        /// </summary>
        protected CosmeticItem cosmeticItem;

        public TextMeshProUGUI titleText;

        public Image glassImage;
        public Image faceImage;
        public Image waterImage;
        public Image pencilImage;

        public TextMeshProUGUI priceText;
        public TextMeshProUGUI timerText;

        public Cosmetics.Type cosmeticType;

        public string id;
        public string iapId;

        /// <summary>
        /// Receives this panel's GameObject with true only when the purchase result is Success, and
        /// false for every other result.
        /// </summary>
        public System.Action<GameObject, bool> onPurchase;

        /// <summary>
        /// Returns early while id is empty or once an item is cached, so repeated calls only look
        /// up once. Lookups prepend the kind, e.g. id "blue" with Type.Water looks up "water-blue";
        /// any other enum value leaves the item null.
        /// </summary>
        protected virtual void Init()
        {
            if (string.IsNullOrEmpty(id))
                return;

            if (cosmeticItem != null)
                return;

            switch (cosmeticType)
            {
                case Cosmetics.Type.Water:
                    cosmeticItem = Cosmetics.GetWater("water-" + id);
                    break;
                case Cosmetics.Type.Glass:
                    cosmeticItem = Cosmetics.GetGlass("glass-" + id);
                    break;
                case Cosmetics.Type.Pencil:
                    cosmeticItem = Cosmetics.GetPencil("pencil-" + id);
                    break;
            }
        }

        protected virtual void Start()
        {
            Init();

            // All three kinds are looked up whatever cosmeticType is, so a bundle id needs a
            // water, a glass and a pencil entry.
            CosmeticWater water = Cosmetics.GetWater("water-" + id);
            waterImage.color = water.color;

            CosmeticGlass glass = Cosmetics.GetGlass("glass-" + id);
            glassImage.sprite = glass.LoadGlassSprite();
            glassImage.color = glass.color;
            faceImage.sprite = glass.LoadFaceHappySprite();

            CosmeticPencil pencil = Cosmetics.GetPencil("pencil-" + id);
            pencilImage.sprite = pencil.LoadSprite();

            isInitialized = Five.IAPManager.Instance.IsInitialized;

            if (isInitialized == false)
                priceText.text = Five.Localization.GetText("loading_ellipsis").ToUpper();
            else
                priceText.text = Five.IAPManager.Instance.GetProductCompletePrice(iapId);

            titleText.text = cosmeticItem.bundleName.ToUpper();
        }

        public virtual void UpdateVisibility()
        {
            Init();
            if (cosmeticItem == null)
                return;

            // All three conditions must hold: the promo has started, time remains, and the player
            // does not own the item.
            gameObject.SetActive(cosmeticItem.IsLimitedPromoStarted() && cosmeticItem.GetLimitedDuration().Ticks > 0 && Cosmetics.HasItem(cosmeticType, cosmeticItem.id) == false);
        }

        /// <summary>
        /// Each frame this does a one-time price refresh when IAP becomes ready, then rebuilds the
        /// countdown from the item's remaining limited duration.
        /// </summary>
        protected virtual void Update()
        {
            if (isInitialized == false && Five.IAPManager.Instance.IsInitialized)
            {
                isInitialized = true;
                priceText.text = Five.IAPManager.Instance.GetProductCompletePrice(iapId);
            }

            if (cosmeticItem != null)
            {
                System.TimeSpan duration = cosmeticItem.GetLimitedDuration();
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                // Remaining whole seconds, clamped at zero so an expired promo shows zeros. For
                // example, 93784 s gives 1 day, (26 % 24) = 2 h, (184 / 60) = 3 min and 4 s, shown
                // as "1D 2H 3M"; 3725 s shows as "1H 2M 5S".
                long totalSeconds = System.Convert.ToInt64(Mathf.Max(0, duration.Ticks / System.TimeSpan.TicksPerSecond));
                long days = (totalSeconds / 86400);
                long hours = (totalSeconds / 3600) % 24;
                long minutes = (totalSeconds % 3600) / 60;
                long seconds = totalSeconds % 60;

                if (days > 0)
                {
                    builder.Append(days);
                    builder.Append("D ");
                    builder.Append(hours);
                    builder.Append("H ");
                    builder.Append(minutes);
                    builder.Append("M");
                }
                else
                {
                    builder.Append(hours);
                    builder.Append("H ");
                    builder.Append(minutes);
                    builder.Append("M ");
                    builder.Append(seconds);
                    builder.Append("S");
                }

                timerText.text = builder.ToString();
            }
        }

        /// <summary>
        /// Starts an IAP purchase for iapId; the result is reported only through onPurchase.
        /// </summary>
        public void Purchase()
        {
            Five.IAPManager.Instance.Purchase(iapId, (result) =>
            {
                if (result == Five.IAPManager.PurchaseResult.Success)
                    onPurchase(gameObject, true);
                else
                    onPurchase(gameObject, false);
            });
        }
    }
}
