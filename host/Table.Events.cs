// The events area of the scene table: the winter2018 and valentine2019 challenge screens, the valentine bundle promo,
// and the menu's event panels.
using UnityEngine;
using Water;

namespace Host
{
    public static partial class Table
    {
        static partial void RegisterEvents()
        {
            SceneTable.Scene("EventWinter2018", () => Blank.Root<EventChallengeController>().eventId = "winter2018");
            SceneTable.Scene("EventValentine2019", () =>
            {
                EventChallengeController challenge = Blank.Root<EventChallengeController>();
                challenge.eventId = "valentine2019";
                Blank.Root<EventValentine2019Controller>();
            });
            SceneTable.Scene("EventValentine2019Promo", () =>
            {
                EventValentine2019PromoController promo = Blank.Root<EventValentine2019PromoController>();
                Object.DestroyImmediate(promo.promoBundle.gameObject);
                PanelEventCosmeticPromoBundle bundle = Blank.Child<PanelEventCosmeticPromoBundle>(promo, "Promo Bundle");
                bundle.eventId = "valentine2019";
                bundle.id = "valentine";
                bundle.cosmeticType = Cosmetics.Type.Water;
                bundle.iapId = AppController.IapId(AppController.IAPBundleValentine);
                promo.promoBundle = bundle;
            });
        }

        // The menu's event panels: the bundle promo (time left only) first, as it is the one that opens on its own,
        // then the challenges with their progress.
        static partial void MainSceneEvents(MainController main)
        {
            PanelEventCosmeticPromo promo = Blank.Child<PanelEventCosmeticPromo>(main.canvas, "Panel Event Valentine Promo");
            promo.id = "valentine2019";
            promo.popupSceneName = "EventValentine2019Promo";
            promo.cosmeticType = Cosmetics.Type.Glass;
            promo.itemId = "valentine-0";
            Object.DestroyImmediate(promo.progressText.gameObject);
            promo.progressText = null;
            PanelEventPromo challenge = Blank.Child<PanelEventPromo>(main.canvas, "Panel Event Valentine");
            challenge.id = "valentine2019";
            challenge.popupSceneName = "EventValentine2019";
            challenge.progressVariableName = "level";
            PanelEventPromo winter = Blank.Child<PanelEventPromo>(main.canvas, "Panel Event Winter");
            winter.id = "winter2018";
            winter.popupSceneName = "EventWinter2018";
            winter.progressVariableName = "level";
            main.eventPromo = new PanelEventPromo[] { promo, challenge, winter };
        }
    }
}
