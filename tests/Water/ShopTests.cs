// The shop: tabs, store prices and "was" prices, the coin-pack gift video, watch video for coins, purchases unpaid and
// paid, remove ads and restore, the VIP subscriber's daily claim, the menu's promo popups and the not-enough-coins popup.
using System;
using System.Linq;
using System.Text;
using Albeza;
using ButtonRemoveAds = Albeza.UI.ButtonRemoveAds;
using Five;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Water;
using Xunit;

namespace Tests.Water
{
    public class ShopTests : Boot
    {
        private static readonly string Weekly = AppController.IapId(AppController.IAPSubscriptionWeekly);

        // Boots, lets the test write what earlier sessions saved, saves, and boots again.
        private void LaunchAfter(Action earlier)
        {
            Launch();
            earlier();
            AlbezaController.Instance.SaveProgress();
            Launch();
        }

        // The stand-in subscription server has answered, which offers VIP to this player.
        private static void VipOffered()
        {
            Assert.True(RunUntil(() => AppController.Instance.IsSubscriptionEnabled));
        }

        private static ShopController OpenShop()
        {
            Start.Tap("MainController.GotoShop");
            Engine.Run(1f);
            return UnityEngine.Object.FindObjectOfType<ShopController>();
        }

        // A button press as the start's "tap" command makes it: the handler, then half a second.
        private static void ClickTab(ShopController shop, int index)
        {
            shop.tabGroup.pages[index].tab.onClick.Invoke();
            Engine.Run(0.5f);
        }

        private static bool PageShown(ShopController shop, int index)
        {
            return shop.tabGroup.pages[index].page.gameObject.activeSelf;
        }

        private static IAPItem[] Packs(ShopController shop)
        {
            return shop.panelCoins.GetComponentsInChildren<IAPItem>(true);
        }

        private static void AssertPopup(string message)
        {
            Assert.NotNull(MNPopup.Current);
            Assert.Equal(Localization.GetText(message), MNPopup.Current.message);
            Assert.True(MNPopup.Choose(0));
        }

        private static IAPManager.PurchaseResult? Buy(string id)
        {
            IAPManager.PurchaseResult? answer = null;
            IAPManager.Instance.Purchase(AppController.IapId(id), r => answer = r);
            Engine.Run(0.5f);
            return answer;
        }

        // The level select and back: the menu's Start runs again on the same menu.
        private static void BackToMenu()
        {
            Tap("MainController.ChooseLevels");
            Engine.Run(1f);
            Tap("LevelsController.Home");
            Engine.Run(1f);
        }

        // The bundle promos that the menu opened this session: their scenes are not in the build, so the log names them.
        private static string[] PromosShown()
        {
            return Debug.Messages.Where(m => m.StartsWith("Error: Scene 'Bundle")).Select(m => m.Split('\'')[1]).ToArray();
        }

        [Fact]
        public void ShopOpensOnBundlesWithStoreAndWasPricesSwitchesTabsAndBackReturns()
        {
            LaunchAfter(VipOffered);
            ShopController shop = OpenShop();
            Assert.True(Loaded("Shop"));
            Assert.True(shop.tabGroup.gameObject.activeSelf);
            Assert.True(PageShown(shop, 0) && !PageShown(shop, 1) && !PageShown(shop, 2));
            foreach (string hidden in new[] { "Watch Video Item", "IAP Bundle Happy", "IAP Bundle Super", "IAP Bundle Snow" })
            {
                Assert.False(shop.panelCoins.Find(hidden).gameObject.activeSelf);
            }

            ClickTab(shop, 1);
            Assert.True(!PageShown(shop, 0) && PageShown(shop, 1) && !PageShown(shop, 2));
            IAPItem pack = Packs(shop)[1];
            Assert.Equal(IAPManager.Instance.GetProductCompletePrice(pack.id), pack.priceText.text);
            Assert.Equal("$0.99", pack.priceText.text);
            Assert.Equal("5000", pack.valueText.text);
            Assert.EndsWith(" 1.58", pack.GetComponentInChildren<FakePrice>().text.text);
            ClickTab(shop, 2);
            Assert.True(PageShown(shop, 2) && !PageShown(shop, 1));
            Assert.Equal("$0.99", shop.vipYearly.priceText.text);
            Assert.False(shop.vipYearly.check.gameObject.activeSelf);
            Assert.Contains("$0.99", shop.trialText.text);
            Assert.Equal("30%", shop.perkBonusCoinsText.text);

            Tap("ShopController.Back");
            Engine.Run(1f);
            Assert.False(Loaded("Shop"));
            AssertNoErrors();
        }

        [Fact]
        public void TheBundlesTabIsSkippedOnceEveryBundleIsBought()
        {
            LaunchAfter(() =>
            {
                VipOffered();
                foreach (string key in new[] { AppController.IAPBundle1Bought, AppController.IAPBundleStarterBought, AppController.IAPBundleSuperBought, AppController.IAPBundleSnowBought })
                {
                    SecurePrefs.SetBool(key, true);
                }
            });
            ShopController shop = OpenShop();
            Assert.Equal(1, shop.tabGroup.activeTab);
            Assert.True(PageShown(shop, 1) && !PageShown(shop, 0));
            Assert.False(shop.buttonBundleStarter.gameObject.activeSelf);
        }

        [Fact]
        public void WithoutVipTheShopHasNoTabsAndShowsTheCoinsOnly()
        {
            Start.Settings.SubscriptionServer = ServerDown;
            Launch();
            ShopController shop = OpenShop();
            Assert.False(shop.tabGroup.gameObject.activeSelf);
            Assert.Equal(new Vector2(0f, -350f), shop.panelCoins.offsetMax);
            Assert.True(PageShown(shop, 1));
            Assert.Equal(4, Packs(shop).Length);
        }

        [Fact]
        public void ACoinPackPlaysTheGiftVideoForCoinsAndHintsWithAToast()
        {
            Start.Settings.SubscriptionServer = ServerDown;
            Launch();
            OpenShop();
            Tap("IAPItem.OnClick");
            Assert.Equal(1000, AppController.Instance.Coins);
            Assert.Equal(5, AppController.Instance.Hints);
            Assert.Equal("1000", PanelCoins.Instance.valueText.text);
            Assert.Contains("Log: [YAds] ShowVideo 1 激励视频得新手礼包", Debug.Messages);
            Assert.Contains("Log: [Toast] 领取新手礼包成功", Debug.Messages);
            Assert.DoesNotContain(Debug.Messages, m => m.Contains("InitiatePurchase"));
        }

        [Theory]
        [InlineData(false, 100)]
        [InlineData(true, 130)]
        public void WatchVideoGivesTheRewardTimesTheVipMultiplierWithAPopupAndSavesIt(bool subscribed, int reward)
        {
            Launch();
            if (subscribed)
            {
                Subscribe();
            }
            ShopController shop = OpenShop();
            Assert.Equal("+100 金币", shop.watchVideoRewardText[0].text);
            Tap("ShopController.WatchVideo");
            Assert.Equal(reward, AppController.Instance.Coins);
            Assert.Equal("0", PanelCoins.Instance.valueText.text);
            Assert.Contains(reward.ToString(), MNPopup.Current.message);
            Assert.Equal(Localization.GetText("reward"), MNPopup.Current.title);
            Assert.True(MNPopup.Choose(0));
            Engine.Run(2f);
            Assert.Equal(reward.ToString(), PanelCoins.Instance.valueText.text);
            foreach (string counter in new[] { AppController.TkStoreVideoIcon, AppController.TkStoreVideoPush, AppController.TkStoreVideoWatch })
            {
                Assert.Equal(1, SecurePrefs.GetLong(counter));
            }

            Launch();
            Assert.Equal(reward, AppController.Instance.Coins);
            AssertNoErrors();
        }

        [Fact]
        public void UnpaidPurchasesOfEveryProductShowTheFailurePopupAndGrantNothing()
        {
            Launch();
            foreach (string id in new[] { "coins.1", "coins.4", "bundle.1", "bundle.starter", "bundle.super", "bundle.snow", "bundle.dracula", "bundle.valentine", "subscription.happy.monthly" })
            {
                Assert.Equal(IAPManager.PurchaseResult.Failed, Buy(id));
                AssertPopup("purchase_failed");
            }
            Assert.Equal(0, AppController.Instance.Coins);
            Assert.Equal(0, AppController.Instance.Hints);
            Assert.False(AppController.Instance.HasBoughtBundle1 || AppController.Instance.HasBoughtBundleStarter || AppController.Instance.HasBoughtBundleSuper || AppController.Instance.HasBoughtBundleSnow);
            Assert.False(AlbezaController.Instance.HasRemoveAds);
            Assert.False(Cosmetics.HasItem(Cosmetics.Type.Glass, "glass-dracula"));
            Assert.False(AppController.Instance.IsSubscribing);
        }

        [Theory]
        [InlineData("coins.1", 900, 0, false, null, null)]
        [InlineData("bundle.1", 3000, 10, true, null, null)]
        [InlineData("bundle.starter", 1000, 5, false, "glass-bird01", null)]
        [InlineData("bundle.super", 12500, 15, true, "glass-person06", null)]
        [InlineData("bundle.snow", 1000, 0, true, "glass-bear01", null)]
        [InlineData("bundle.dracula", 0, 0, false, "glass-dracula", "water-dracula")]
        [InlineData("bundle.valentine", 0, 0, false, "glass-valentine-0", "water-valentine")]
        public void APaidReceiptGrantsWhatTheProductHolds(string id, int coins, int hints, bool removesAds, string glass, string water)
        {
            Launch();
            StoreSimulation.paid = true;
            Assert.Equal(IAPManager.PurchaseResult.Success, Buy(id));
            AssertPopup("thank_you_iap");
            Assert.Equal(coins, AppController.Instance.Coins);
            Assert.Equal(hints, AppController.Instance.Hints);
            Assert.Equal(removesAds, AlbezaController.Instance.HasRemoveAds);
            if (glass != null)
            {
                Assert.True(Cosmetics.HasItem(Cosmetics.Type.Glass, glass));
                Assert.Equal(glass, Cosmetics.GetUsedGlass().id);
            }
            if (water != null)
            {
                Assert.Equal(water, Cosmetics.GetUsedWater().id);
                Assert.Equal(water.Replace("water", "pencil"), Cosmetics.GetUsedPencil().id);
            }
            Launch();
            Assert.Equal(coins, AppController.Instance.Coins);
            AssertNoErrors();
        }

        [Fact]
        public void CoinPacksAddUpButABundleGrantsOnlyOnce()
        {
            Launch();
            StoreSimulation.paid = true;
            Buy("coins.1");
            Buy("coins.1");
            Assert.Equal(1800, AppController.Instance.Coins);
            Buy("bundle.1");
            Buy("bundle.1");
            Assert.Equal(4800, AppController.Instance.Coins);
            Assert.Equal(10, AppController.Instance.Hints);
            Assert.True(AppController.Instance.HasBoughtBundle1);
        }

        [Fact]
        public void APaidSubscriptionThanksAndTheServersAnswerTurnsVipOn()
        {
            LaunchAfter(VipOffered);
            StoreSimulation.paid = true;
            ShopController shop = OpenShop();
            ClickTab(shop, 2);
            shop.vipWeekly.OnClick();
            Engine.Run(0.5f);
            Assert.Equal(Localization.GetText("vip"), MNPopup.Current.title);
            AssertPopup("thank_you_iap");
            Assert.Contains("Log: [IAP] InitiatePurchase " + Weekly + " -> paid", Debug.Messages);
            Assert.True(RunUntil(() => AppController.Instance.IsSubscribing));
            Assert.Equal(1.3f, AppController.Instance.CoinMultiplier);
            ClickTab(shop, 1);
            ClickTab(shop, 2);
            Assert.True(shop.vipWeekly.check.gameObject.activeSelf);
        }

        [Fact]
        public void RemoveAdsFailsUnpaidAndOncePaidHidesItsButtonsWhileRestoreFindsNothing()
        {
            Start.Settings.SubscriptionServer = ServerDown;
            Launch();
            ShopController shop = OpenShop();
            GameObject removeAds = shop.panelCoins.GetComponentInChildren<ButtonRemoveAds>().gameObject;
            Tap("ButtonRemoveAds.OnClick");
            AssertPopup("purchase_failed");
            Assert.True(removeAds.activeSelf);
            Assert.False(AlbezaController.Instance.HasRemoveAds);

            StoreSimulation.paid = true;
            Tap("ButtonRemoveAds.OnClick");
            AssertPopup("thank_you_iap");
            Assert.True(AlbezaController.Instance.HasRemoveAds);
            Assert.False(removeAds.activeSelf);

            Tap("ShopController.Back");
            Engine.Run(1f);
            Assert.False(MainController.Instance.buttonNoAds.gameObject.activeSelf);
            shop = OpenShop();
            Assert.Null(shop.panelCoins.GetComponentInChildren<ButtonRemoveAds>());

            StoreSimulation.paid = false;
            Tap("ButtonRestore.OnClick");
            Assert.Equal(Localization.GetText("restore"), MNPopup.Current.title);
            AssertPopup("restore_success");
            Assert.Equal(0, AppController.Instance.Coins);
        }

        // A test server answers the redeem day; the next day the player comes back to the game, which asks it again.
        [Fact]
        public void AVipSubscriberClaimsTheDailyCoinsAndHintsOnceADay()
        {
            long day = 20000;
            using (LocalServer server = new LocalServer())
            {
                server.Route("/", "application/json", (q, a) => Encoding.UTF8.GetBytes("{\"d\":" + day + ",\"r\":3600}"));
                Start.Settings.SubscriptionServer = server.Url;
                Launch();
                Subscribe();
                MainController main = MainController.Instance;
                Assert.True(AlbezaController.Instance.HasRemoveAds);
                for (int days = 1; days <= 2; days++)
                {
                    Assert.True(RunUntil(() => main.buttonVIPIcon.gameObject.activeSelf));
                    Tap("MainController.AccessVIP");
                    SubscriptionController screen = UnityEngine.Object.FindObjectOfType<SubscriptionController>();
                    Assert.True(screen.panelWeeklyIcon.gameObject.activeSelf);
                    Assert.False(screen.panelMonthlyIcon.gameObject.activeSelf);
                    Tap("SubscriptionController.ClaimCoins");
                    Tap("SubscriptionController.ClaimHints");
                    Assert.Equal(150 * days, AppController.Instance.Coins);
                    Assert.Equal(2 * days, AppController.Instance.Hints);
                    Assert.False(main.buttonVIPIcon.gameObject.activeSelf);

                    Tap("SubscriptionController.ClaimCoins");
                    AssertPopup("vip_not_ready");
                    Tap("SubscriptionController.ClaimHints");
                    AssertPopup("vip_not_ready");
                    Assert.Equal(150 * days, AppController.Instance.Coins);
                    Tap("SubscriptionController.Skip");
                    Assert.False(Loaded("Subscription"));
                    Engine.Pause(true);
                    day++;
                    Engine.Pause(false);
                }
            }
        }

        [Fact]
        public void TheSubscriptionScreenClosesAtOnceForANonSubscriber()
        {
            Launch();
            SceneManager.LoadScene("Subscription", LoadSceneMode.Additive);
            Engine.Run(1f);
            Assert.False(Loaded("Subscription"));
            Assert.Equal(0, AppController.Instance.Coins);
        }

        [Fact]
        public void PromosBeginAtTheThirdSessionAndTakeTurnsAtTheIntervalSkippingBoughtBundles()
        {
            Start.Settings.SubscriptionServer = ServerDown;
            Launch();
            Launch();
            Assert.Empty(PromosShown());
            Launch();
            Assert.Equal(new[] { "BundleSnowPromo" }, PromosShown());
            Start.Key(KeyCode.Escape);
            Assert.Equal(Localization.GetText("quit_confirm"), MNPopup.Current.message);
            MNPopup.Choose(0);

            RemoteVars.Load((collection, id, value) => collection == "promo" && id == "interval" ? "10" : value);
            BackToMenu();
            Assert.Single(PromosShown());
            Engine.Run(10f);
            BackToMenu();
            Assert.Equal(new[] { "BundleSnowPromo", "BundleStarterPromo" }, PromosShown());

            SecurePrefs.SetBool(AppController.IAPBundle1Bought, true);
            AlbezaController.Instance.SaveProgress();
            Launch();
            Assert.Equal(new[] { "BundleSuperPromo" }, PromosShown());
            Launch();
            Assert.Equal(new[] { "BundleSnowPromo" }, PromosShown());
        }

        [Fact]
        public void TheVipPromoShowsFromTheTenthLevelAndItsUnpaidOfferKeepsItOpenUntilClosed()
        {
            LaunchAfter(() =>
            {
                VipOffered();
                SecurePrefs.SetLong("legacy_level", 10);
                SecurePrefs.SetInt(AppController.PromoOrderPrefsKey, 4);
            });
            Assert.Equal(2, AppController.Instance.SessionOrder);
            Assert.True(Loaded("VIPPromo"));
            VIPPromoController promo = UnityEngine.Object.FindObjectOfType<VIPPromoController>();
            Assert.Equal("$0.99", promo.vipMonthly.priceText.text);
            Assert.Equal("150", promo.perkRewardCoinsText.text);

            promo.vipMonthly.OnClick();
            Engine.Run(0.5f);
            AssertPopup("purchase_failed");
            Assert.True(Loaded("VIPPromo"));
            Assert.False(promo.vipMonthly.check.gameObject.activeSelf);
            Tap("VIPPromoController.Close");
            Assert.False(Loaded("VIPPromo"));
            Assert.Equal(0, SecurePrefs.GetInt(AppController.PromoOrderPrefsKey));
        }

        [Fact]
        public void NotEnoughCoinsWatchVideoRunsTheCallbackAndShopOpensTheShop()
        {
            Launch();
            int called = 0;
            AppController.Instance.ShowNotEnoughCoins(() => called++);
            Engine.Run(1f);
            Assert.True(Loaded("NotEnoughCoins"));
            Tap("NotEnoughCoinsController.WatchVideo");
            Assert.Equal(1, called);
            Assert.False(Loaded("NotEnoughCoins"));

            AppController.Instance.ShowNotEnoughCoins(() => called++);
            Engine.Run(1f);
            Start.Tap("NotEnoughCoinsController.GotoShop");
            Engine.Run(1f);
            Assert.True(Loaded("Shop"));
            Assert.Equal(1, called);
            AssertNoErrors();
        }
    }
}
