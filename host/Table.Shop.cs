// The shop area of the scene table: the Shop (coin counter; tabs over the bundles, coins and VIP pages) and the VIP offer.
using Albeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Water;

namespace Host
{
    public static partial class Table
    {
        static partial void RegisterShop()
        {
            SceneTable.Scene("Shop", ShopScene);
            SceneTable.Scene("VIPPromo", () => { Blank.Root<VIPPromoController>().sceneName = "VIPPromo"; });
        }

        // The coins page is the one saved active; the bundles and VIP pages are opened by their tabs. The coins page
        // lists the items the code hides by name, remove ads, restore and the four coin packs with their "was" prices.
        private static void ShopScene()
        {
            Blank.Root<PanelCoins>();
            ShopController shop = Blank.Root<ShopController>();
            RectTransform bundles = Blank.Child<RectTransform>(shop, "Page Bundles");
            RectTransform vip = Blank.Child<RectTransform>(shop, "Page VIP");
            shop.tabGroup.pages = new[]
            {
                new TabGroup.TabbedPage { tab = Tab(shop.tabGroup, "Tab Bundles"), page = bundles },
                new TabGroup.TabbedPage { tab = Tab(shop.tabGroup, "Tab Coins"), page = shop.panelCoins },
                new TabGroup.TabbedPage { tab = Tab(shop.tabGroup, "Tab VIP"), page = vip }
            };
            shop.tabGroup.onTabChanged.AddPersistentListener(new UnityAction<int>(shop.OnTabChanged));

            shop.buttonBundle1.name = "Button Bundle Happy";
            shop.buttonBundleStarter.name = "Button Bundle Starter";
            shop.buttonBundleSuper.name = "Button Bundle Super";
            shop.buttonBundleSnow.name = "Button Bundle Snow";
            foreach (Component item in new Component[] { shop.buttonBundle1, shop.buttonBundleStarter, shop.buttonBundleSuper, shop.buttonBundleSnow })
            {
                item.transform.SetParent(bundles, false);
            }
            foreach (Component item in new Component[] { shop.vipWeekly, shop.vipMonthly, shop.vipYearly, shop.perkRewardCoinsText, shop.perkRewardHintsText, shop.perkBonusCoinsText, shop.panelTrial, shop.trialText, shop.panelAgreementiOS })
            {
                item.transform.SetParent(vip, false);
            }

            RectTransform watchVideo = Blank.Child<RectTransform>(shop.panelCoins, "Watch Video Item");
            shop.buttonWatchVideo = new[] { watchVideo };
            shop.watchVideoRewardText = new[] { Blank.Child<TextMeshProUGUI>(watchVideo, "Text Reward") };
            foreach (string name in new[] { "IAP Bundle Happy", "IAP Bundle Super", "IAP Bundle Snow" })
            {
                Blank.Child<RectTransform>(shop.panelCoins, name);
            }
            Blank.Child<ButtonRemoveAds>(shop.panelCoins, "IAP Remove Ads");
            Blank.Child<ButtonRestore>(shop.panelCoins, "Button Restore").forceEnabled = true;
            for (int n = 1; n <= 4; n++)
            {
                IAPItem pack = Blank.Child<IAPItem>(shop.panelCoins, "IAP Coins " + n);
                pack.id = AppController.IapId("coins." + n);
                Blank.Child<FakePrice>(pack, "Was Price").id = pack.id;
            }
            bundles.gameObject.SetActive(false);
            vip.gameObject.SetActive(false);
        }

        private static Button Tab(Component tabGroup, string name)
        {
            Button tab = Blank.Child<Button>(tabGroup, name);
            tab.gameObject.AddComponent<Image>();
            return tab;
        }
    }
}
