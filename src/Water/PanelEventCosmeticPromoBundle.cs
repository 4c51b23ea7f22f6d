/*
 * A bundle promo whose timing comes from an event instead of the item's own limited promo. Init
 * adds the event lookup on top of the base item lookup. Start sets only the price text, and Update
 * counts down the event's remaining duration. Visibility requires the item to resolve, the event
 * to be running with time left, and the item to be unowned.
 */
using UnityEngine;

namespace Water
{
    using TMPro;
    using UnityEngine.Events;

    public class PanelEventCosmeticPromoBundle : PanelCosmeticPromoBundle
    {
        /// <summary>
        /// Looked up once from eventId; Init still reaches this lookup when the base item lookup
        /// returned early because id was empty.
        /// </summary>
        private EventItem eventItem;

        public string eventId;

        protected override void Init()
        {
            base.Init();

            if (eventItem != null)
                return;

            eventItem = Events.GetEvent(eventId);
        }

        /// <summary>
        /// Replaces the base Start entirely, so no images or title are assigned here.
        /// </summary>
        protected override void Start()
        {
            Init();

            isInitialized = Five.IAPManager.Instance.IsInitialized;

            if (isInitialized == false)
                priceText.text = Five.Localization.GetText("loading_ellipsis").ToUpper();
            else
                priceText.text = Five.IAPManager.Instance.GetProductCompletePrice(iapId);
        }

        public override void UpdateVisibility()
        {
            Init();
            if (cosmeticItem == null)
                return;

            // Relies on eventId resolving to an event whenever the cosmetic item resolves.
            gameObject.SetActive(eventItem.IsEventStarted() && eventItem.GetEventDuration().Ticks > 0 && Cosmetics.HasItem(cosmeticType, cosmeticItem.id) == false);
        }

        /// <summary>
        /// Uses the same timer format as the base class (3725 s gives "1H 2M 5S"), but it is driven
        /// by the event's duration and runs only when the event resolved.
        /// </summary>
        protected override void Update()
        {
            if (isInitialized == false && Five.IAPManager.Instance.IsInitialized)
            {
                isInitialized = true;
                priceText.text = Five.IAPManager.Instance.GetProductCompletePrice(iapId);
            }

            if (eventItem != null)
            {
                System.TimeSpan duration = eventItem.GetEventDuration();
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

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
    }
}
