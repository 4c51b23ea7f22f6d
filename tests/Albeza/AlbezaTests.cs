// The SDK layer (issue 3) as the game joins it through AlbezaController: boot, save, consent, ads, purchases,
// tracker, settings, cross promo and haptics; then the rules those jobs rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Albeza;
using Five;
using Five.Module;
using UnityEngine;
using UnityEngine.Purchasing;
using Water;
using Xunit;
using ButtonRemoveAds = Albeza.UI.ButtonRemoveAds;
using ButtonRestore = Albeza.UI.ButtonRestore;
using CrossPromo = Albeza.UI.CrossPromo;
using MainController = Water.MainController;

namespace Tests.Albeza
{
    public class AlbezaTests : Boot
    {
        private const string Banner = "YOUR_MAX_BANNER_AD_UNIT_ID";
        private const string ShowInterstitial = "[MAX] ShowInterstitial";

        private readonly List<(string id, Dictionary<string, string> payload)> events = new List<(string, Dictionary<string, string>)>();

        private static AlbezaController Sdk => AlbezaController.Instance;

        private static int Logged(string start) => Debug.Messages.Count(m => m.StartsWith("Log: " + start));

        private List<Dictionary<string, string>> Events(string id) => events.Where(e => e.id == id).Select(e => e.payload).ToList();

        // Records the tracker's events from here on (each start clears the static hooks).
        private void Watch() => Tracker.onEventLogged += (id, payload) => events.Add((id, payload));

        // A start whose scene ticks forceGDPR: the inspector value is on the controller once it wakes, before MAX answers.
        private int LaunchNeedingConsent()
        {
            int raised = 0;
            Action tick = () =>
            {
                if (AlbezaController.IsReady && !Sdk.forceGDPR)
                {
                    Sdk.forceGDPR = true;
                    Sdk.onShouldShowGDPRConsent.AddListener(() => raised++);
                }
            };
            Engine.OnFixedUpdate += tick;
            try
            {
                Launch();
            }
            finally
            {
                Engine.OnFixedUpdate -= tick;
            }
            return raised;
        }

        // ----- boot and save -----

        [Fact]
        public void BootLoadsThePrefsSetsDefaultsWiresIAPAndLaunchesTheSdks()
        {
            Launch();
            Assert.False(Sdk.IsMuted || Sdk.IsSFXMuted);
            Assert.True(Sdk.IsVibrationEnabled);
            Assert.Equal(100, RemoteVars.Get<int>("ads", "rewarded_video"));
            Assert.Equal(AlbezaController.InterstitialMethod.Timer, Sdk.interstitialMethod);
            Assert.True(IAPManager.Instance.IsInitialized);
            Assert.Equal("$0.99", Sdk.RemoveAdsPrice);
            Assert.True(Tracker.IsReady);
            Assert.True(RunUntil(() => EzLauncher.CurrentProgress == EzLauncher.TotalProgress));
            Assert.All(new[] { "[MAX] InitializeSdk", "[Facebook] Init", "[AppsFlyer] init", "[Firebase] CheckDependenciesAsync", "[Swrve] Init" },
                sdk => Assert.Equal(1, Logged(sdk)));
            Assert.True(Sdk.IsGDPRConsentConfirmed && Sdk.AnalyticsConsent && Sdk.AdsConsent);
            Assert.Equal(0, Logged("[MAX] SetHasUserConsent False"));
            Assert.Equal(1, Logged("[MAX] CreateBanner " + Banner + " BottomCenter"));
            AssertNoErrors();
        }

        [Fact]
        public void SaveProgressAndPauseWriteSaveDatThatANewStartReadsBack()
        {
            Launch();
            AppController.Instance.AddCoins(250, "test");
            Sdk.SaveProgress();
            Assert.True(File.Exists(Path.Combine(dataPath, "save.dat")));
            Launch();
            Assert.Equal(250, AppController.Instance.Coins);
            AppController.Instance.AddCoins(5, "test");
            Engine.Pause(true);
            Launch();
            Assert.Equal(255, AppController.Instance.Coins);
            AssertNoErrors();
        }

        // ----- consent -----

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void AStartNeedingConsentWaitsForTheChoiceThenStoresItAndSetsTheSdks(bool analytics, bool ads)
        {
            Assert.Equal(1, LaunchNeedingConsent());
            Assert.True(Sdk.IsGDPRApplicable && SecurePrefs.GetBool("gdpr_applicable"));
            Assert.False(SecurePrefs.GetBool("gdpr_consent_confirmed"));
            Assert.Equal(0, Logged("[AppsFlyer] init") + Logged("[Swrve] Init") + Logged("[MAX] SetHasUserConsent") + Logged("[MAX] CreateBanner"));

            Engine.Run(0.2f);
            Assert.True(Loaded("GDPR"));
            GDPRController.Instance.toggleAnalytics.SetState(analytics, false);
            GDPRController.Instance.toggleAds.SetState(ads, false);
            GDPRController.Instance.Understand();
            Engine.Run(0.2f);
            Assert.False(Loaded("GDPR"));
            Assert.True(SecurePrefs.GetBool("gdpr_consent_confirmed"));
            Assert.Equal(analytics, SecurePrefs.GetBool("gdpr_analytics"));
            Assert.Equal(ads, SecurePrefs.GetBool("gdpr_ads"));
            Assert.True(Logged("[MAX] SetHasUserConsent " + ads) > 0);
            Assert.Equal(0, Logged("[MAX] SetHasUserConsent " + !ads));
            Assert.Equal(analytics ? 1 : 0, Logged("[AppsFlyer] init"));
            Assert.Equal(analytics ? 1 : 0, Logged("[Swrve] Init"));
            Assert.Equal(1, Logged("[MAX] CreateBanner"));
            AssertNoErrors();
        }

        // ----- ads -----

        [Fact]
        public void InterstitialsOnTheCounterShowEveryThirdCallAndRunTheCallbackWhenClosedOrNotShown()
        {
            Launch();
            Sdk.interstitialMethod = AlbezaController.InterstitialMethod.Counter;
            Watch();
            int closed = 0;
            List<int> shownAt = new List<int>();
            for (int call = 1; call <= 7; call++)
            {
                int before = Logged(ShowInterstitial);
                Sdk.ShowInterstitialAd(() => closed++);
                Engine.Run(0.1f);
                if (Logged(ShowInterstitial) > before)
                {
                    shownAt.Add(call);
                }
            }
            Assert.Equal(new[] { 3, 6 }, shownAt);
            Assert.Equal(7, closed);
            Assert.Equal(new[] { "1", "2" }, Events("player.interstitial").Select(p => p["interstitialOrder"]));
            Assert.Equal(1, Logged("[AppsFlyer] trackRichEvent viewInterstitial.1times"));
            AssertNoErrors();
        }

        [Fact]
        public void InterstitialsOnTheTimerWaitTheRemoteDelayBetweenShows()
        {
            Launch();
            RemoteVars.Load((collection, id, fallback) => id == "interstitial_delay" ? "5" : fallback);
            Engine.Run(5f);
            Sdk.ShowInterstitialAd();
            Engine.Run(3f);
            Sdk.ShowInterstitialAd();
            Assert.Equal(1, Logged(ShowInterstitial));
            Engine.Run(2.5f);
            Sdk.ShowInterstitialAd();
            Sdk.ShowInterstitialAd();
            Engine.Run(0.1f);
            Assert.Equal(2, Logged(ShowInterstitial));
        }

        [Fact]
        public void ARewardedAdRunsItsCallbackOnceAndLogsWatchVideo()
        {
            Launch();
            Watch();
            int rewarded = 0;
            Sdk.ShowRewardedAd(() => rewarded++, "shop");
            Engine.Run(0.5f);
            Assert.Equal(1, rewarded);
            Sdk.ShowRewardedAd(() => rewarded += 10, "gacha");
            Engine.Run(0.5f);
            Assert.Equal(11, rewarded);
            List<Dictionary<string, string>> videos = Events("player.watchVideo");
            Assert.Equal(new[] { "shop", "gacha" }, videos.Select(p => p["watchVideoSource"]));
            Assert.Equal(new[] { "1", "2" }, videos.Select(p => p["watchVideoOrder"]));
            Assert.Equal(2, Logged("[Swrve] NamedEvent player.watchVideo"));
            Assert.Equal(1, Logged("[AppsFlyer] trackRichEvent watchVideo.1times"));
            AssertNoErrors();
        }

        // ----- purchases -----

        [Fact]
        public void AnUnpaidRemoveAdsPurchaseFailsWithThePopupAndGrantsNothing()
        {
            Launch();
            List<IAPManager.PurchaseResult> results = new List<IAPManager.PurchaseResult>();
            Sdk.PurchaseRemoveAds(results.Add);
            Engine.Run(0.2f);
            Assert.Equal(new[] { IAPManager.PurchaseResult.Failed }, results);
            Assert.Equal(Localization.GetText("purchase_failed"), MNPopup.Current.message);
            Assert.True(MNPopup.Choose(0));
            Assert.False(Sdk.HasRemoveAds);
            Assert.Equal(0, Logged("[MAX] DestroyBanner"));
            AssertNoErrors();
        }

        [Fact]
        public void APaidRemoveAdsIsAppliedDropsBannersAndInterstitialsAndStaysOnTheNextStart()
        {
            Launch();
            Watch();
            StoreSimulation.paid = true;
            ButtonRemoveAds button = new GameObject("Button Remove Ads").AddComponent<ButtonRemoveAds>();
            int purchased = 0;
            button.onPurchased.AddListener(() => purchased++);
            button.OnClick();
            Engine.Run(0.2f);
            Assert.True(Sdk.HasRemoveAds);
            Assert.Equal(1, purchased);
            Assert.False(button.gameObject.activeSelf);
            Assert.Equal(1, Logged("[MAX] DestroyBanner " + Banner));
            Assert.Equal(Localization.GetText("thank_you_iap"), MNPopup.Current.message);
            var iap = events.Where(e => e.payload.ContainsKey("iapOrder")).ToList();
            Assert.Equal(new[] { "IAP." + Application.identifier + ".ads.remove", "player.buyIAP" }, iap.Select(e => e.id));
            Assert.All(iap, e => Assert.Equal("1", e.payload["iapOrder"]));
            int goneOn = 0;
            Enumerable.Range(0, 6).ToList().ForEach(i => Sdk.ShowInterstitialAd(() => goneOn++));
            Assert.Equal(0, Logged(ShowInterstitial));
            Assert.Equal(6, goneOn);

            Launch();
            Assert.True(Sdk.HasRemoveAds);
            Assert.Equal(0, Logged("[MAX] CreateBanner"));
            AssertNoErrors();
        }

        [Fact]
        public void RestoreFindsNothingToRestoreAndTheButtonSaysSo()
        {
            Launch();
            GameObject go = new GameObject("Button Restore");
            go.SetActive(false);
            ButtonRestore button = go.AddComponent<ButtonRestore>();
            button.forceEnabled = true;
            go.SetActive(true);
            int restored = 0;
            button.onRestoreSuccess.AddListener(() => restored++);
            button.OnClick();
            Engine.Run(0.2f);
            Assert.Equal(1, restored);
            Assert.Equal(Localization.GetText("restore_success"), MNPopup.Current.message);
            Assert.Equal(1, Logged("[IAP] RestoreTransactions -> nothing to restore"));
            Assert.False(Sdk.HasRemoveAds);
            AssertNoErrors();
        }

        // ----- tracker -----

        [Fact]
        public void EventsLoggedBeforeTheTrackerIsReadyAreQueuedThenFlushedInOrderAndCountersCarryOn()
        {
            // Read before the session starts, the active playtime counts from that read.
            SecurePrefs.Init(null, null);
            Assert.Equal("0.00", Tracker.PayloadBasic()["playtimeActive"]);

            Launch();
            Watch();
            bool ready = false;
            Tracker.isReadyValidation += () => ready;
            Tracker.Instance.Log("first", Tracker.PayloadBasic());
            Tracker.Instance.Log("second", Tracker.PayloadBasic());
            Tracker.Instance.FlushLogQueue();
            Assert.Empty(events);

            ready = true;
            Tracker.Instance.FlushLogQueue();
            Tracker.Instance.FlushLogQueue();
            Assert.Equal(new[] { "first", "second" }, events.Select(e => e.id));
            long order = long.Parse(events[0].payload["sendTrackEventOrder"]);
            Assert.Equal(order + 1, long.Parse(events[1].payload["sendTrackEventOrder"]));
            Assert.Equal(1, Logged("[Swrve] NamedEvent first"));
            Sdk.SaveProgress();
            Launch();
            Assert.True((long)Tracker.PayloadBasic()["sendTrackEventOrder"] > order + 1);
        }

        [Fact]
        public void UserPropertiesUpdateOnPauseAtMostEveryTenSeconds()
        {
            Launch();
            List<Dictionary<string, string>> updates = new List<Dictionary<string, string>>();
            Tracker.onUserPropertiesReady += updates.Add;
            Engine.Pause(true);
            Assert.Single(updates);
            Engine.Run(9.5f);
            Engine.Pause(true);
            Engine.Pause(false);
            Engine.Pause(true);
            Dictionary<string, string> properties = Assert.Single(updates);
            Assert.Equal(Application.version, properties["user.installBuildVersion"]);
            Assert.Equal(Application.version, properties["user.currentBuildVersion"]);
            Assert.Equal("0", properties["user.playtimeFirstSession"]);
            Assert.Equal("0", properties["user.coinCurrent"]);
            Assert.True(properties.ContainsKey("user.appsflyerID"));
            Assert.Equal(1, Logged("[Swrve] UserUpdate"));
        }

        // ----- settings, cross promo and haptics -----

        [Fact]
        public void MusicSoundAndVibrationToggleAndPersist()
        {
            Launch();
            Sdk.ToggleMuteMusic();
            Sdk.ToggleMuteSFX();
            Sdk.ToggleVibration();
            Sdk.SaveProgress();
            Launch();
            Assert.True(Sdk.IsMuted && AudioManager.Instance.IsMusicMuted());
            Assert.True(Sdk.IsSFXMuted && AudioManager.Instance.IsSFXMuted());
            Assert.False(Sdk.IsVibrationEnabled);

            Sdk.ToggleMuteMusic();
            Sdk.ToggleMuteSFX();
            Sdk.ToggleVibration();
            Assert.False(Sdk.IsMuted || AudioManager.Instance.IsMusicMuted() || Sdk.IsSFXMuted || AudioManager.Instance.IsSFXMuted());
            Assert.True(Sdk.IsVibrationEnabled);
        }

        [Fact]
        public void CrossPromoAndHapticsTakeTheirStandInPathsWithoutError()
        {
            Launch();
            CrossPromo.Thumbnail.Preload(false);
            CrossPromo.Thumbnail.Refresh();
            CrossPromo.Thumbnail.Show(0f, 0f, 200f, 200f, 0f);
            CrossPromo.Interstitial.Preload(true);
            Sdk.TriggerTaptic(2f);
            Sdk.ToggleVibration();
            Sdk.TriggerTaptic(2f);
            Engine.Run(0.5f);
            AssertNoErrors();
        }

        // ----- rules the jobs rest on -----

        [Fact]
        public void ATamperedSaveIsReportedAndTheGameStartsFromDefaults()
        {
            Launch();
            AppController.Instance.AddCoins(900, "test");
            Sdk.ToggleVibration();
            Sdk.SaveProgress();
            string save = Path.Combine(dataPath, "save.dat");
            byte[] bytes = File.ReadAllBytes(save);
            bytes[bytes.Length / 2] ^= 0x5A;
            File.WriteAllBytes(save, bytes);

            Launch();
            Assert.Single(Debug.Messages, m => m.StartsWith("Error: Error parsing save file"));
            Assert.Equal(0, AppController.Instance.Coins);
            Assert.True(Sdk.IsVibrationEnabled);
            Assert.True(Loaded("Main"));
        }

        [Fact]
        public void ARefusedConsentKeepsAnalyticsOffAtTheNextStart()
        {
            LaunchNeedingConsent();
            Sdk.ConfirmGDPRConsent(false, false);
            Assert.Equal(1, LaunchNeedingConsent());
            Assert.True(Sdk.IsGDPRConsentConfirmed);
            Assert.False(Sdk.AnalyticsConsent || Sdk.AdsConsent);
            Assert.Equal(0, Logged("[AppsFlyer] init") + Logged("[Swrve] Init") + Logged("[MAX] SetHasUserConsent True"));
            Assert.True(Logged("[MAX] SetHasUserConsent False") > 0);
            Assert.Equal(1, Logged("[MAX] CreateBanner"));
        }
    }
}
