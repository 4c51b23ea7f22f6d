/*
 * Central singleton that loads an encrypted save into SecurePrefs on Awake, applies the stored
 * audio settings, wires purchase, analytics and push callbacks, and then starts the ad, purchase
 * and analytics SDKs through EzLauncher. The analytics SDKs are added only when analytics consent
 * is stored. GDPR consent goes from the MAX SDK init callback into SecurePrefs flags.
 * SetConsentEnabled and UpdateSDKConsentSettings push those flags out to each SDK, and Update
 * polls for a confirmation given later before refreshing ads. MAX ad callbacks toggle isWatchingAd
 * and the banner flags, which drive the safe-area padding in Update and keep OnApplicationPause
 * from closing a session during an ad.
 */
using System.IO;
using UnityEngine;
using Five;
using TMPro;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using Albeza.UI;
using UnityEngine.Purchasing;
using Albeza;
using Five.Module;
using Firebase.Messaging;
using SwrveUnity;
using UnityEngine.Analytics;
using Five.Module.Launcher;

namespace Albeza
{
    /// <summary>
    /// Implements ISwrvePushNotificationListener because Awake passes this instance to the Swrve
    /// launcher, which routes push callbacks to the two notification methods at the end of the
    /// class.
    /// </summary>
    public sealed class AlbezaController : Singleton<AlbezaController>, ISwrvePushNotificationListener
    {
        /// <summary>
        /// Epoch that the remote event helpers add seconds to, so a stored timestamp of 86400 maps
        /// to exactly one day after this instant, in UTC.
        /// </summary>
        public static readonly DateTime UnixDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

        /// <summary>
        /// A generic UnityEvent needs a concrete serializable subclass to show in the Inspector.
        /// This one is invoked with the purchase system's initialization success flag.
        /// </summary>
        [Serializable]
        public class InAppPurchaseInitializedEvent : UnityEvent<bool> { }

        /// <summary>
        /// Chooses how ShowInterstitialAd decides it is time for an ad. Counter counts calls
        /// against interstitial_repeat, and Timer compares unscaled seconds since the last ad
        /// against interstitial_delay.
        /// </summary>
        public enum InterstitialMethod
        {
            Counter,
            Timer
        }

        /// <summary>
        /// Read only by RefreshAllAds to anchor the MAX banner. The safe-area padding in Update is
        /// the same for both positions.
        /// </summary>
        public enum BannerAdPosition
        {
            Bottom,
            Top
        }

        /// <summary>
        /// Inspector-facing mirror of Unity IAP's ProductType. Awake maps each value to the
        /// ProductType of the same name.
        /// </summary>
        public enum IAPType
        {
            Consumable,
            NonConsumable,
            Subscription
        }

        /// <summary>
        /// An extra store product that Awake registers after the built-in remove-ads product. The
        /// id is passed to the store unchanged.
        /// </summary>
        [Serializable]
        public struct IAPItem
        {
            public string id;
            public IAPType type;
        }

        #region serialized fields
        /// <summary>
        /// Both keys go to SecurePrefs.Init before the save file is read. If Deserialize throws,
        /// the error is logged and the game runs on whatever SecurePrefs already holds.
        /// </summary>
        [Header("SecurePrefs")]
        public string securePrefsKey;
        public string securePrefsSerializeKey;
        /// <summary>
        /// The file name is joined to PersistentDataPath both for the load in Awake and for every
        /// write in SaveProgress.
        /// </summary>
        public string securePrefsFilename = "save.dat";

        [Header("AudioClips")]
        public AudioClip soundClick;

        [Header("Default Settings")]
        public int interstitialRepeat = 3;
        /// <summary>
        /// Seconds of unscaled time between interstitials in Timer mode. Like the repeat count, it
        /// is only the remote default.
        /// </summary>
        public float interstitialDelay = 60;
        public InterstitialMethod interstitialMethod;
        public BannerAdPosition bannerAdPosition;
        /// <summary>
        /// Every entry is added to the IAP launcher in Awake with its mapped product type.
        /// </summary>
        public IAPItem[] iapItems;
        /// <summary>
        /// When true, the MAX init callback always takes the consent-prompt branch, even where
        /// consent does not apply or has already been confirmed.
        /// </summary>
        public bool forceGDPR;
        /// <summary>
        /// Skips both the Firebase token subscription in Awake and the Firebase launcher in
        /// SetConsentEnabled.
        /// </summary>
        public bool disableFirebase;
        /// <summary>
        /// Optional check OR-ed with the stored remove-ads flag in HasRemoveAds. Unity does not
        /// serialize delegates, so it has to be assigned from code.
        /// </summary>
        public Func<bool> customHasRemoveAds;

        [Header("Events")]
        public UnityEvent onSecurePrefsInitialized = new UnityEvent();
        public InAppPurchaseInitializedEvent onInAppPurchaseInitialized = new InAppPurchaseInitializedEvent();

        [Serializable]
        public class ButtonExClickedEvent : UnityEvent<Transform> { }
        public ButtonExClickedEvent onButtonExClicked = new ButtonExClickedEvent();

        [Serializable]
        public class NotificationEvent : UnityEvent<System.Object> { }
        /// <summary>
        /// Both events carry the notification dictionary handed over by the Swrve listener methods
        /// at the end of the class.
        /// </summary>
        public NotificationEvent onPushNotificationReceived = new NotificationEvent();
        public NotificationEvent onPushNotificationOpened = new NotificationEvent();

        /// <summary>
        /// Raised from the MAX init callback when a consent prompt is needed. Update notices when
        /// ConfirmGDPRConsent later stores the confirmation.
        /// </summary>
        public UnityEvent onShouldShowGDPRConsent = new UnityEvent();
        /// <summary>
        /// Raised whenever EzLauncher reports progress 1, including the direct report
        /// SetConsentEnabled makes when no launcher is registered.
        /// </summary>
        public UnityEvent onSDKInitialized = new UnityEvent();
        /// <summary>
        /// Raised after the Swrve init callback has switched RemoteVars to read from Swrve
        /// resources.
        /// </summary>
        public UnityEvent onRemoteVarsUpdated = new UnityEvent();
        #endregion

        /// <summary>
        /// Static, so other code can check it before touching Instance. Only the instance that
        /// passes the singleton check in Awake sets it.
        /// </summary>
        private static bool isReady;
        public static bool IsReady { get { return isReady; } }

        /// <summary>
        /// SecurePrefs keys. Renaming one leaves existing saves holding the value under the old
        /// name only.
        /// </summary>
        private const string PrefsMuteMusic = "mute";
        private const string PrefsMuteSFX = "mute_sfx";
        private const string PrefsVibration = "vibration";

        private const string PrefsRemoveAds = "remove_ads";

        /// <summary>
        /// Holds the last whole-day play-time count seen by the event handler, so each retention
        /// milestone is sent only when that count changes.
        /// </summary>
        private const string PrefsUserLaunchDay = "user_launch_day";

        /// <summary>
        /// Applicable is set when a prompt was requested. Confirmed is set once consent was
        /// answered by the user or by the SDK. The analytics and ads keys hold the two choices read
        /// by AnalyticsConsent and AdsConsent.
        /// </summary>
        private const string PrefsGDPRApplicable = "gdpr_applicable";
        private const string PrefsGDPRConsentConfirmed = "gdpr_consent_confirmed";
        private const string PrefsGDPRAnalytics = "gdpr_analytics";
        private const string PrefsGDPRAds = "gdpr_ads";

        /// <summary>
        /// An empty value turns the matching part off. AppsFlyer needs both the app id and the dev
        /// key, MAX needs the SDK key, and an empty banner id stops banner creation in
        /// RefreshAllAds.
        /// </summary>
        private const string appsFlyerAppId = "YOUR_APPSFLYER_APP_ID";
        private const string appsFlyerDevKey = "YOUR_APPSFLYER_DEV_KEY";
        private const string maxSdkKey = "YOUR_MAX_SDK_KEY";
        private const string maxBannerAdId = "YOUR_MAX_BANNER_AD_UNIT_ID";
        private const string maxInterstitialAdUnitId = "YOUR_MAX_INTERSTITIAL_AD_UNIT_ID";
        private const string maxRewardedAdUnitId = "YOUR_MAX_REWARDED_AD_UNIT_ID";

        /// <summary>
        /// Returned by the readiness delegate given to Tracker. Set at the end of Awake, after
        /// SetConsentEnabled has started the launchers.
        /// </summary>
        private static bool isEzLauncherReady;
        /// <summary>
        /// Guards SaveProgress, so nothing is written before Awake has tried to read the save file
        /// and the stored data is not replaced by fresh defaults.
        /// </summary>
        private bool isSecurePrefsLoaded;

        /// <summary>
        /// Built in Awake from the application identifier, so com.example.game gives
        /// com.example.game.ads.remove. It is null before Awake runs.
        /// </summary>
        private static string IAPRemoveAds;

        /// <summary>
        /// Child Touchable whose active state means input is blocked. The three input members look
        /// it up lazily.
        /// </summary>
        private Touchable inputBlocker;
        /// <summary>
        /// -1 means not started. Awake replaces both sentinels, the counter with 0 and the time
        /// with the current unscaled time, so the first interstitial waits a full repeat count or
        /// delay.
        /// </summary>
        private int interstitialAdCounter = -1;
        private float interstitialAdLastShown = -1;
        /// <summary>
        /// Products whose receipts were sent to AppsFlyer for validation. Only
        /// ClearIAPValidationQueue empties it, and GetIAPValidationQueue hands out the live list
        /// itself.
        /// </summary>
        private List<Product> iapValidationQueue = new List<Product>();

        /// <summary>
        /// Uninitialized until the first ui.gameplayReady event, Started while playing, and Closed
        /// after a pause that logged sessionEnd. Resuming from Closed starts a new session.
        /// </summary>
        public enum SessionState
        {
            Uninitialized,
            Started,
            Closed
        }
        private SessionState currentSessionState = SessionState.Uninitialized;

        /// <summary>
        /// Update pads the safe area only while all three banner flags are true. isWatchingAd marks
        /// an ad on screen, so the pause that the ad causes is not counted as a session end.
        /// </summary>
        private bool isBannerAdCreated, isBannerAdLoaded, isBannerAdVisible, isWatchingAd;

        /// <summary>
        /// Set by ShowRewardedAd. The callback runs on close only if the reward event has already
        /// set rewardedAdSuccess, and the source string goes into the watchVideo log.
        /// </summary>
        private System.Action rewardedAdCallback;
        private string rewardedAdSource;
        private bool rewardedAdApproved, rewardedAdSuccess;

        /// <summary>
        /// Held while an interstitial is on screen, then run once on dismiss and cleared.
        /// </summary>
        private System.Action interstitialAdCallback;
        private string moPubBannerAdId;

        /// <summary>
        /// Becomes true once the customer user id has been passed to AppsFlyer, so the progress
        /// handler does this only once.
        /// </summary>
        private bool isAppsFlyerTrackAppLaunchCalled;
        private bool isPushNotificationRegistered;
        /// <summary>
        /// Set when a consent prompt was requested. While it is set and consent is unconfirmed,
        /// RefreshAllAds loads nothing, and Update clears it once confirmation appears.
        /// </summary>
        private bool shouldCheckGDPR;

        private SwrveLauncher swrveLauncher;
        private IAPLauncher iapLauncher;
        private AppsFlyerLauncher appsFlyerLauncher;
        private FirebaseLauncher firebaseLauncher;
        private MaxLauncher maxLauncher;
        private FacebookLauncher facebookLauncher;

        private HapticManager hapticManager;

        /// <summary>
        /// Launchers handed to EzLauncher.Launch. AddLauncher keeps out nulls and duplicates, so
        /// repeated consent calls add the analytics launchers only once.
        /// </summary>
        private List<ILauncher> launchers = new List<ILauncher>();

        /// <summary>
        /// Caches Application.persistentDataPath in PlayerPrefs on first use and returns the cached
        /// string afterwards. The save file therefore stays at the first path seen, even if the
        /// platform path later changes.
        /// </summary>
        public string PersistentDataPath
        {
            get
            {
                string path = PlayerPrefs.GetString("persistentDataPath");
                if (string.IsNullOrEmpty(path))
                {
                    path = Application.persistentDataPath;
                    PlayerPrefs.SetString("persistentDataPath", path);
                    PlayerPrefs.Save();
                }
                return path;
            }
        }

        void Reset()
        {
        }

        /// <summary>
        /// The order matters. SecurePrefs must be loaded before settings, consent and remove-ads
        /// are read. The Tracker handlers must be attached before the launchers start.
        /// SetConsentEnabled comes near the end because it starts EzLauncher.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // A duplicate instance stops here, so only one controller sets up the SDKs and
            // subscribes to their callbacks.
            if (Instance != this)
            {
                return;
            }

            isReady = true;

            Application.targetFrameRate = 60;

            IAPRemoveAds = Application.identifier + ".ads.remove";

            #region Setup Initial Secureprefs
            // Init must come before Deserialize. An unreadable file is not deleted; the error is
            // only logged.
            SecurePrefs.Init(securePrefsKey, securePrefsSerializeKey);
            string saveFile = Path.Combine(PersistentDataPath, securePrefsFilename);
            if (File.Exists(saveFile))
            {
                try
                {
                    SecurePrefs.Deserialize(File.ReadAllBytes(saveFile));
                }
                catch (Exception e)
                {
                    Debug.LogError("Error parsing save file: " + e.Message);
                }
            }
            // Set even when parsing failed, so the next SaveProgress overwrites the unreadable
            // file.
            isSecurePrefsLoaded = true;
            #endregion

            #region set default value for settings
            // Only the music key is tested. When it is missing, all three defaults are written
            // together: both mutes off and vibration on.
            if (!SecurePrefs.HasKey(PrefsMuteMusic))
            {
                SecurePrefs.SetBool(PrefsMuteMusic, false);
                SecurePrefs.SetBool(PrefsMuteSFX, false);
                SecurePrefs.SetBool(PrefsVibration, true);
            }
            #endregion

            // Applies the stored mute state at startup, so AudioManager.Instance must already
            // exist at this point.
            if (IsMuted)
            {
                AudioManager.Instance.MuteMusic();
            }

            if (IsSFXMuted)
            {
                AudioManager.Instance.MuteSFX();
            }

            onSecurePrefsInitialized.Invoke();

            #region Ezdata - NSTools
            // Registers defaults in the ads collection. The Swrve init callback later reloads
            // RemoteVars from Swrve resources, with these values as the fallbacks.
            RemoteVars.Add("ads", "interstitial_repeat", interstitialRepeat);
            RemoteVars.Add("ads", "interstitial_delay", interstitialDelay);
            RemoteVars.Add("ads", "applovin_max_android_api_level", 28);
            #endregion

            #region IAP
            // The handlers are attached before the IAP launcher is built, so the purchase system's
            // callbacks reach this controller.
            IAPManager.Instance.customReceiptValidation += CustomReceiptValidation;
            IAPManager.Instance.onInitialized += OnInAppPurchaseInitialized;
            IAPManager.Instance.onReceiptValidated += OnReceiptValidated;
            IAPManager.Instance.onPurchaseFailed += OnPurchaseFailed;
            #endregion

            #region UI Update
            // Clears any input block left on, then lets ButtonRemoveAds reflect the remove-ads
            // flag just loaded.
            EnableInput();
            ButtonRemoveAds.UpdateUI();
            #endregion

            #region Initialize AlbezaAnalytics
            // Tracker asks this delegate whether it is ready. It reports false until
            // isEzLauncherReady is set at the end of Awake.
            Tracker.InitializeSession();
            Tracker.isReadyValidation += delegate { return isEzLauncherReady; };

            // apps flyer
            Tracker.onEventLogged += delegate (string eventId, Dictionary<string, string> payload)
            {
                // Events are mirrored to other services only with analytics consent. Events whose
                // id starts with unlockLevel skip Swrve but still reach AppsFlyer under their own
                // name.
                if (!AnalyticsConsent) return;

                if (SwrveLauncher.IsSDKInitialized && !eventId.StartsWith("unlockLevel"))
                {
                    SwrveComponent.Instance.SDK.NamedEvent(eventId, payload);
                }

                if (AppsFlyerLauncher.IsLaunched)
                {
                    // send every session
                    if (eventId == "ui.gameplayReady")
                    {
                        // Only the first gameplayReady of a launch sends sessionStart. After that,
                        // OnApplicationPause sends it when the app resumes from a Closed session.
                        if (currentSessionState == SessionState.Uninitialized)
                        {
                            AppsFlyer.trackRichEvent("sessionStart", new Dictionary<string, string> { });
                            Debug.Log("ALBEZA: New session started.");
                        }
                        currentSessionState = SessionState.Started;
                    }
                    // watch video
                    else if (eventId == "player.watchVideo")
                    {
                        // The payload must contain watchVideoSource, because the dictionary
                        // indexer throws on a missing key.
                        string watchVideoSource = payload["watchVideoSource"];
                        // A milestone event is added only when the order value lands exactly on 1,
                        // 5, 10, 15, 20, 30, 40 or 50. For example, a value of 6 sends only the
                        // plain watchVideo event.
                        long watchVideoOrder = Tracker.GetOrder("watchVideoOrder");
                        AppsFlyer.trackRichEvent("watchVideo", new Dictionary<string, string> { });
                        switch (watchVideoOrder)
                        {
                            case 1: AppsFlyer.trackRichEvent("watchVideo.1times", new Dictionary<string, string> { }); break;
                            case 5: AppsFlyer.trackRichEvent("watchVideo.5times", new Dictionary<string, string> { }); break;
                            case 10: AppsFlyer.trackRichEvent("watchVideo.10times", new Dictionary<string, string> { }); break;
                            case 15: AppsFlyer.trackRichEvent("watchVideo.15times", new Dictionary<string, string> { }); break;
                            case 20: AppsFlyer.trackRichEvent("watchVideo.20times", new Dictionary<string, string> { }); break;
                            case 30: AppsFlyer.trackRichEvent("watchVideo.30times", new Dictionary<string, string> { }); break;
                            case 40: AppsFlyer.trackRichEvent("watchVideo.40times", new Dictionary<string, string> { }); break;
                            case 50: AppsFlyer.trackRichEvent("watchVideo.50times", new Dictionary<string, string> { }); break;
                        }
                    }
                    // view interstitial
                    else if (eventId == "player.interstitial")
                    {
                        AppsFlyer.trackRichEvent("viewInterstitial", new Dictionary<string, string> { });
                        // Same milestone rule as for videos, keyed on interstitialOrder. A value
                        // of 10 sends viewInterstitial and viewInterstitial.10times.
                        long interstitialOrder = Tracker.GetOrder("interstitialOrder");
                        switch (interstitialOrder)
                        {
                            case 1: AppsFlyer.trackRichEvent("viewInterstitial.1times", new Dictionary<string, string> { }); break;
                            case 5: AppsFlyer.trackRichEvent("viewInterstitial.5times", new Dictionary<string, string> { }); break;
                            case 10: AppsFlyer.trackRichEvent("viewInterstitial.10times", new Dictionary<string, string> { }); break;
                            case 15: AppsFlyer.trackRichEvent("viewInterstitial.15times", new Dictionary<string, string> { }); break;
                            case 20: AppsFlyer.trackRichEvent("viewInterstitial.20times", new Dictionary<string, string> { }); break;
                            case 30: AppsFlyer.trackRichEvent("viewInterstitial.30times", new Dictionary<string, string> { }); break;
                            case 40: AppsFlyer.trackRichEvent("viewInterstitial.40times", new Dictionary<string, string> { }); break;
                            case 50: AppsFlyer.trackRichEvent("viewInterstitial.50times", new Dictionary<string, string> { }); break;
                        }
                    }
                    // buy IAP
                    else if (eventId.StartsWith("IAP."))
                    {
                        // Purchases reach AppsFlyer under their IAP.productId name with revenue 0
                        // and quantity 1. The payload must contain iapCurrency.
                        string afEventId = eventId;
                        Dictionary<string, string> afPayload = new Dictionary<string, string>() {
                            { "af_currency", payload["iapCurrency"] },
                            { "af_revenue", "0" },
                            { "af_quantity", "1" },
                        };
                        AppsFlyer.trackRichEvent(afEventId, afPayload);
                    }
                    // unlockLevel
                    else if (eventId.StartsWith("unlockLevel"))
                    {
                        AppsFlyer.trackRichEvent(eventId, new Dictionary<string, string>());
                    }
                }

                // users retained
                var days = Tracker.PlayTimeTotal / TimeSpan.TicksPerDay;
                // days is total play time in ticks divided by TicksPerDay, so 36 hours gives 1.
                // The milestone is sent the first time any event is logged after the count
                // changes, and the new count is stored whether or not AppsFlyer is launched.
                var previousLaunchDay = SecurePrefs.GetLong(PrefsUserLaunchDay);

                if (days != previousLaunchDay)
                {
                    if (AppsFlyerLauncher.IsLaunched)
                    {
                        switch (days)
                        {
                            case 1: AppsFlyer.trackRichEvent("retained.1day", new Dictionary<string, string> { }); break;
                            case 3: AppsFlyer.trackRichEvent("retained.3day", new Dictionary<string, string> { }); break;
                            case 7: AppsFlyer.trackRichEvent("retained.7day", new Dictionary<string, string> { }); break;
                            case 14: AppsFlyer.trackRichEvent("retained.14day", new Dictionary<string, string> { }); break;
                            case 30: AppsFlyer.trackRichEvent("retained.30day", new Dictionary<string, string> { }); break;
                            case 60: AppsFlyer.trackRichEvent("retained.60day", new Dictionary<string, string> { }); break;
                            case 90: AppsFlyer.trackRichEvent("retained.90day", new Dictionary<string, string> { }); break;
                        }
                    }

                    SecurePrefs.SetLong(PrefsUserLaunchDay, days);
                }
            };

            // Writes the AppsFlyer id into the property map that Tracker passes in, when consent
            // allows and AppsFlyer is running.
            Tracker.onUserPropertiesUpdated += delegate (Dictionary<string, string> userProperties)
            {
                if (!AnalyticsConsent) return;

                if (AppsFlyerLauncher.IsLaunched)
                {
                    userProperties["user.appsflyerID"] = AppsFlyer.getAppsFlyerId();
                }
            };

            // Forwards the finished user properties to Swrve as a user update, only with consent
            // and once the Swrve SDK is initialized.
            Tracker.onUserPropertiesReady += delegate (Dictionary<string, string> userProperties)
            {
                if (!AnalyticsConsent) return;

                if (SwrveLauncher.IsSDKInitialized)
                {
                    SwrveComponent.Instance.SDK.UserUpdate(userProperties);
                }
            };
            #endregion

            #region EzLauncher
            // iap
            iapLauncher = new IAPLauncher()
                .SetListener(IAPManager.Instance)
                .AddProduct(IAPRemoveAds, ProductType.NonConsumable);
            // The remove-ads product is always registered first, as non-consumable. The inspector
            // items follow it, and an enum value matching no case stays Consumable.
            for (int i = 0; i < iapItems.Length; i++)
            {
                var productType = ProductType.Consumable;
                switch (iapItems[i].type)
                {
                    case IAPType.Consumable:
                        productType = ProductType.Consumable;
                        break;
                    case IAPType.NonConsumable:
                        productType = ProductType.NonConsumable;
                        break;
                    case IAPType.Subscription:
                        productType = ProductType.Subscription;
                        break;
                }
                iapLauncher.AddProduct(iapItems[i].id, productType);
            }

            // services
            var swrveConfig = new SwrveUnity.SwrveConfig();
            swrveConfig.PushNotificationEnabled = true;
            swrveConfig.AndroidPushProvider = AndroidPushProvider.GOOGLE_FIREBASE;
            swrveConfig.AndroidPushNotificationTitle = Application.productName;
            swrveConfig.AndroidPushNotificationIconId = "__default_profile";
            swrveConfig.AndroidPushNotificationLargeIconId = "__default_profile_large";
            swrveConfig.AndroidPushNotificationMaterialIconId = "__default_profile";
            // The init callback makes every RemoteVars lookup ask Swrve's resource manager, with
            // the registered default as the fallback, and then notifies listeners.
            swrveLauncher = new SwrveLauncher(
                AlbezaSettings.SwrveAppId,
                AlbezaSettings.SwrveApiKey,
                swrveConfig,
                this,
                delegate ()
                {
                    RemoteVars.Load(delegate (string collection, string id, string defaultValue)
                    {
                        var resourceManager = SwrveComponent.Instance.SDK.ResourceManager;
                        var variable = resourceManager.GetResourceAttribute(collection, id, defaultValue);
                        return variable;
                    });
                    onRemoteVarsUpdated.Invoke();
                });

            // appsFlyerLauncher stays null when either value is empty, and SetConsentEnabled
            // checks for that before adding it.
            if (!String.IsNullOrEmpty(appsFlyerAppId) && !String.IsNullOrEmpty(appsFlyerDevKey))
            {
                appsFlyerLauncher = new AppsFlyerLauncher(appsFlyerAppId, appsFlyerDevKey);
            }

            // Always created, but added to the launch list only with analytics consent and when
            // Firebase is not disabled.
            firebaseLauncher = new FirebaseLauncher();

            if (!String.IsNullOrEmpty(maxSdkKey))
            {
                maxLauncher = new MaxLauncher(maxSdkKey)
                    .SetOnSdkInitialized(delegate (MaxSdkBase.SdkConfiguration config)
                    {
                        // By operator precedence this reads as ((applies or unknown) and not
                        // confirmed) or forceGDPR. A user who has already confirmed is therefore
                        // prompted again only when forced.
                        if ((config.ConsentDialogState == MaxSdkBase.ConsentDialogState.Applies || config.ConsentDialogState == MaxSdkBase.ConsentDialogState.Unknown) && !IsGDPRConsentConfirmed
                            || forceGDPR)
                        {
                            onShouldShowGDPRConsent.Invoke();
                            shouldCheckGDPR = true;
                            SecurePrefs.SetBool(PrefsGDPRApplicable, true);
                        }
                        else if (config.ConsentDialogState == MaxSdkBase.ConsentDialogState.DoesNotApply)
                        {
                            // Where consent does not apply, both analytics and ads are granted and
                            // stored as confirmed. ConfirmGDPRConsent relaunches with the
                            // analytics SDKs and saves.
                            ConfirmGDPRConsent(true, true);
                            shouldCheckGDPR = false;
                            IsAllowedToPreloadAds = true;
                        }
                        else
                        {
                            // Reached when consent was already confirmed, or for any other dialog
                            // state. The stored choices are confirmed again and re-applied.
                            ConfirmGDPRConsent(AnalyticsConsent, AdsConsent);
                            shouldCheckGDPR = false;
                            IsAllowedToPreloadAds = true;
                        }

                        // A stored confirmation overrides a prompt requested above. With forceGDPR
                        // and an existing confirmation, ads still preload at once.
                        if (IsGDPRConsentConfirmed)
                        {
                            shouldCheckGDPR = false;
                            IsAllowedToPreloadAds = true;
                        }

                        // Mirrors the stored flag. No code in this class sets it back to false, so
                        // once true it stays true across launches.
                        IsGDPRApplicable = SecurePrefs.GetBool(PrefsGDPRApplicable);

                        RefreshAllAds();
                    });
            }

            facebookLauncher = new FacebookLauncher();

            // List order is MAX, Facebook, then IAP. SetConsentEnabled appends the analytics
            // launchers after these.
            if (maxLauncher != null) AddLauncher(maxLauncher);
            AddLauncher(facebookLauncher);
            AddLauncher(iapLauncher);

            // Subscribed once here. Loads log a request event, shows and hides toggle
            // isWatchingAd, and load failures schedule a retry five seconds later.
            MaxSdkCallbacks.OnInterstitialHiddenEvent += Max_OnInterstitialDismissedEvent;
            MaxSdkCallbacks.OnInterstitialLoadedEvent += Max_OnInterstitialLoadedEvent;
            MaxSdkCallbacks.OnInterstitialDisplayedEvent += Max_OnInterstitialShownEvent;
            MaxSdkCallbacks.OnInterstitialLoadFailedEvent += Max_OnInterstitialLoadFailedEvent;
            MaxSdkCallbacks.OnRewardedAdHiddenEvent += Max_OnRewardedVideoClosedEvent;
            MaxSdkCallbacks.OnRewardedAdReceivedRewardEvent += Max_OnRewardedVideoReceivedRewardEvent;
            MaxSdkCallbacks.OnRewardedAdLoadFailedEvent += Max_OnRewardedVideoFailedEvent;
            MaxSdkCallbacks.OnRewardedAdLoadedEvent += Max_OnRewardedVideoLoadedEvent;
            MaxSdkCallbacks.OnRewardedAdDisplayedEvent += Max_OnRewardedVideoShownEvent;
            MaxSdkCallbacks.OnBannerAdLoadedEvent += Max_OnAdLoadedEvent;
            MaxSdkCallbacks.OnBannerAdLoadFailedEvent += Max_OnAdFailedEvent;

            // Does its work only at progress 1. Consent is pushed again now that the SDKs exist,
            // queued analytics are flushed if allowed, and ads are refreshed.
            EzLauncher.onProgress += delegate (float p)
            {
                if (p == 1)
                {
                    if (AnalyticsConsent)
                    {
                        Tracker.Instance.FlushLogQueue();
                    }

                    UpdateSDKConsentSettings(AnalyticsConsent, AdsConsent);

                    RefreshAllAds();

                    // The AppsFlyer customer id is set at most once and only when Swrve is
                    // launched and initialized. Otherwise a later progress-1 report tries again.
                    if (!isAppsFlyerTrackAppLaunchCalled && AppsFlyerLauncher.IsLaunched)
                    {
                        bool isCustomerUserIdSet = true;
                        if (SwrveLauncher.IsLaunched && SwrveLauncher.IsSDKInitialized)
                        {
                            AppsFlyer.setCustomerUserID(SwrveComponent.Instance.SDK.UserId);
                            Debug.Log("AppsFlyer.setCustomerUserID");
                        }
                        else
                        {
                            isCustomerUserIdSet = false;
                        }
                        if (isCustomerUserIdSet)
                        {
                            isAppsFlyerTrackAppLaunchCalled = true;
                            Debug.Log("AppsFlyer.trackAppLaunch");
                        }
                    }

                    onSDKInitialized.Invoke();
                }
            };
            #endregion

            #region Firebase Notification
            if (!disableFirebase)
            {
                // The Firebase token is passed to AppsFlyer as the uninstall token, if AppsFlyer
                // is running when it arrives.
                FirebaseMessaging.TokenReceived += OnTokenReceived;
            }
            #endregion

            // Launches with the stored choices. Without analytics consent, only MAX, Facebook and
            // IAP are in the list.
            SetConsentEnabled(AnalyticsConsent, AdsConsent);

            // A consent confirmed in an earlier session allows preloading before the MAX init
            // callback runs.
            if (IsGDPRConsentConfirmed)
            {
                IsAllowedToPreloadAds = true;
            }

            isEzLauncherReady = true;

            // Replaces the -1 sentinels, so the first-call branches in ShowInterstitialAd are not
            // taken after Awake. With a repeat of 3, the third call is the first one that can show
            // an ad.
            if (interstitialAdCounter == -1) interstitialAdCounter = 0;
            if (interstitialAdLastShown == -1) interstitialAdLastShown = Time.unscaledTime;

            // Logs the level parsed from the OS string. The result is 0 when that string does not
            // parse.
            Debug.Log("Android API Level: " + GetAndroidAPILevel());

            // Created last, and TriggerTaptic returns early until it exists.
            hapticManager = new HapticManager();
        }

        /// <summary>
        /// Ignores null and already-listed launchers, so SetConsentEnabled can be called many times
        /// without duplicate entries.
        /// </summary>
        void AddLauncher(ILauncher launcher)
        {
            if (launcher == null) return;
            if (launchers.Contains(launcher)) return;
            launchers.Add(launcher);
        }

        private void OnTokenReceived(object sender, TokenReceivedEventArgs e)
        {
            if (AppsFlyerLauncher.IsLaunched)
            {
                AppsFlyer.updateServerUninstallToken(e.Token);
            }
        }

        /// <summary>
        /// Stores both choices, adds the analytics launchers when allowed, and launches the whole
        /// list again. Revoking analytics does not remove launchers already added; it only switches
        /// tracking off through UpdateSDKConsentSettings.
        /// </summary>
        public void SetConsentEnabled(bool analytics, bool ads)
        {
            SecurePrefs.SetBool(PrefsGDPRAnalytics, analytics);
            SecurePrefs.SetBool(PrefsGDPRAds, ads);

            if (analytics)
            {
                if (appsFlyerLauncher != null) AddLauncher(appsFlyerLauncher);
                if (!disableFirebase) AddLauncher(firebaseLauncher);
                AddLauncher(swrveLauncher);
            }

            // With no launcher at all, progress 1 is raised by hand so the completion work in the
            // progress handler still runs.
            if (launchers.Count > 0)
            {
                EzLauncher.Launch(launchers.ToArray());
            }
            else
            {
                if (EzLauncher.onProgress != null) EzLauncher.onProgress(1);
            }

            UpdateSDKConsentSettings(analytics, ads);
        }

        /// <summary>
        /// Each Unity Analytics setter has its own try block so one exception does not skip the
        /// rest. A MissingMethodException from PerformanceReporting is swallowed without logging.
        /// </summary>
        void UpdateSDKConsentSettings(bool analytics, bool ads)
        {
            if (AppsFlyerLauncher.IsLaunched)
            {
                AppsFlyer.setDeviceTrackingDisabled(!analytics);
                AppsFlyer.stopTracking(!analytics);
                AppsFlyer.setCollectAndroidID(analytics);
                AppsFlyer.setCollectIMEI(analytics);
            }

            if (FirebaseLauncher.IsInitialized)
            {
                FirebaseMessaging.TokenRegistrationOnInitEnabled = analytics;
            }

            try { Analytics.enabled = analytics; }
            catch (Exception e) { Debug.LogError(e); }

            try { Analytics.deviceStatsEnabled = analytics; }
            catch (Exception e) { Debug.LogError(e); }

            try { Analytics.limitUserTracking = !analytics; }
            catch (Exception e) { Debug.LogError(e); }

            try { PerformanceReporting.enabled = analytics; }
            catch (MissingMethodException) { }
            catch (Exception e) { Debug.LogError(e); }

            // The ads choice goes to MAX only after confirmation, so a prompt that is still
            // unanswered leaves MAX's consent state unchanged.
            if (IsGDPRConsentConfirmed)
            {
                if (ads)
                {
                    try
                    {
                        if (MaxLauncher.IsLaunched)
                        {
                            MaxSdkAndroid.SetHasUserConsent(true);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        if (MaxLauncher.IsLaunched)
                        {
                            MaxSdkAndroid.SetHasUserConsent(false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each frame recomputes the safe-area padding from the banner flags and checks whether
        /// consent was confirmed since the prompt was requested.
        /// </summary>
        void Update()
        {
            if (isBannerAdCreated && isBannerAdLoaded && isBannerAdVisible)
            {
                // Banner height follows screen height in dp: 720 or more gives 90, 400 or more
                // gives 50, otherwise 32. For example, 1920 px at 480 dpi is 640 dp, so the banner
                // is 50 dp, which is 150 px.
                var screenHeightInDp = PxToDp(Screen.height);
                var bannerHeightInDp = 32;
                if (screenHeightInDp >= 720f)
                {
                    bannerHeightInDp = 90;
                }
                else if (screenHeightInDp >= 400f)
                {
                    bannerHeightInDp = 50;
                }
                var bannerHeightInPx = DpToPx(bannerHeightInDp);
                // The padding shifts y by the banner height and shrinks the height by the same
                // amount, whichever edge the banner sits on.
                SafeArea.globalSafeAreaPadding = new Rect(
                    0,
                    bannerHeightInPx,
                    0,
                    -bannerHeightInPx
                );
            }
            else
            {
                SafeArea.globalSafeAreaPadding = new Rect(
                    0,
                    0,
                    0,
                    0
                );
            }

            // Completes a deferred consent. Once ConfirmGDPRConsent has stored confirmation,
            // preloading is allowed, queued analytics are flushed if consented, and ads load.
            if (shouldCheckGDPR && IsGDPRConsentConfirmed)
            {
                shouldCheckGDPR = false;
                IsAllowedToPreloadAds = true;
                if (AnalyticsConsent)
                {
                    Tracker.Instance.FlushLogQueue();
                }
                RefreshAllAds();
            }
        }

        /// <summary>
        /// A pause while an ad is on screen does not end the session; the flag is cleared instead,
        /// so the next pause counts. Progress is saved on every pause once SecurePrefs is
        /// initialized.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                if (SecurePrefs.IsInitialized)
                {
                    if (!isWatchingAd)
                    {
                        // Only a Started session with positive active time, and a ready Tracker,
                        // is closed and reported.
                        var sessionActive = Tracker.CurrentPlayTimeActive / TimeSpan.TicksPerSecond;
                        if (currentSessionState == SessionState.Started && sessionActive > 0 && Tracker.IsReady)
                        {
                            if (AppsFlyerLauncher.IsLaunched)
                            {
                                // Durations are sent in minutes, as ticks divided by
                                // TicksPerMinute. For example, 90 seconds of active play gives 1.5
                                // before Tracker.Decimal formats it.
                                AppsFlyer.trackRichEvent("sessionEnd", new Dictionary<string, string>
                                    {
                                        { "af_param_1", Tracker.Decimal(Tracker.CurrentPlayTimeActive / (float)TimeSpan.TicksPerMinute) },
                                    });
                                AppsFlyer.trackRichEvent("playtimeActive", new Dictionary<string, string>
                                    {
                                        { "af_param_1", Tracker.Decimal(Tracker.PlayTimeActive / (float)TimeSpan.TicksPerMinute) },
                                    });
                            }
                            currentSessionState = SessionState.Closed;
                            Debug.Log("ALBEZA: Session closed: " + sessionActive + "s");
                        }
                        Tracker.Instance.UpdateUserProperties();
                    }
                    else
                    {
                        isWatchingAd = false;
                    }
                    SaveProgress();
                }
            }
            else
            {
                // A resume starts a new session only if the last pause closed one.
                if (currentSessionState == SessionState.Closed)
                {
                    if (AppsFlyerLauncher.IsLaunched)
                    {
                        AppsFlyer.trackRichEvent("sessionStart", new Dictionary<string, string> { });
                    }
                    currentSessionState = SessionState.Started;
                    Tracker.Instance.ForceResetInstantiateTime();
                    Debug.Log("ALBEZA: New session started.");
                }
            }
        }

        /// <summary>
        /// Marks consent as answered before applying it, so UpdateSDKConsentSettings, called inside
        /// SetConsentEnabled, passes the ads choice to MAX. The result is saved at once.
        /// </summary>
        public void ConfirmGDPRConsent(bool analytics, bool ads)
        {
            SecurePrefs.SetBool(PrefsGDPRConsentConfirmed, true);
            SetConsentEnabled(analytics, ads);
            SaveProgress();
        }

        /// <summary>
        /// Overwrites the save file with the full SecurePrefs blob. A null serialization writes
        /// nothing, and IO errors are only logged.
        /// </summary>
        public void SaveProgress()
        {
            if (!isSecurePrefsLoaded) return;

            var serialized = SecurePrefs.Serialize();
            if (serialized != null)
            {
                try
                {
                    string saveFile = Path.Combine(PersistentDataPath, securePrefsFilename);
                    File.WriteAllBytes(saveFile, serialized);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error while saving data: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Input is enabled by deactivating the blocker, so a Touchable must exist under this
        /// object.
        /// </summary>
        public void EnableInput()
        {
            if (inputBlocker == null)
            {
                inputBlocker = GetComponentInChildren<Touchable>();
            }
            inputBlocker.gameObject.SetActive(false);
        }

        public void DisableInput()
        {
            if (inputBlocker == null)
            {
                inputBlocker = GetComponentInChildren<Touchable>();
            }
            inputBlocker.gameObject.SetActive(true);
        }

        public bool IsInputEnabled
        {
            get
            {
                if (inputBlocker == null)
                {
                    inputBlocker = GetComponentInChildren<Touchable>();
                }
                return !inputBlocker.gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Reads the stored flag directly, so it reflects a toggle at once, even before that toggle
        /// is saved.
        /// </summary>
        public bool IsMuted
        {
            get { return SecurePrefs.GetBool(PrefsMuteMusic); }
        }

        /// <summary>
        /// Flips the stored flag, then applies it. The change reaches disk only at the next
        /// SaveProgress, for example on pause.
        /// </summary>
        public void ToggleMuteMusic()
        {
            SecurePrefs.SetBool(PrefsMuteMusic, !SecurePrefs.GetBool(PrefsMuteMusic));
            if (IsMuted)
            {
                AudioManager.Instance.MuteMusic();
            }
            else
            {
                AudioManager.Instance.UnmuteMusic();
            }
        }

        public bool IsSFXMuted
        {
            get { return SecurePrefs.GetBool(PrefsMuteSFX); }
        }

        public void ToggleMuteSFX()
        {
            SecurePrefs.SetBool(PrefsMuteSFX, !SecurePrefs.GetBool(PrefsMuteSFX));
            if (IsSFXMuted)
            {
                AudioManager.Instance.MuteSFX();
            }
            else
            {
                AudioManager.Instance.UnmuteSFX();
            }
        }

        public bool IsVibrationEnabled
        {
            get { return SecurePrefs.GetBool(PrefsVibration); }
        }

        /// <summary>
        /// Only the stored flag changes. Vibrate and TriggerTaptic read it each time they are
        /// called.
        /// </summary>
        public void ToggleVibration()
        {
            SecurePrefs.SetBool(PrefsVibration, !SecurePrefs.GetBool(PrefsVibration));
        }

        /// <summary>
        /// Both choices are whatever SetConsentEnabled last stored.
        /// </summary>
        public bool AnalyticsConsent
        {
            get { return SecurePrefs.GetBool(PrefsGDPRAnalytics); }
        }

        public bool AdsConsent
        {
            get { return SecurePrefs.GetBool(PrefsGDPRAds); }
        }

        /// <summary>
        /// Set only from the MAX init callback, so it stays false until that callback has run.
        /// </summary>
        public bool IsGDPRApplicable { get; internal set; }

        public bool IsGDPRConsentConfirmed
        {
            get { return SecurePrefs.GetBool(PrefsGDPRConsentConfirmed); }
        }

        /// <summary>
        /// Checked last in RefreshAllAds. Set once consent is confirmed or does not apply, and
        /// never reset in this class.
        /// </summary>
        public bool IsAllowedToPreloadAds { get; internal set; }

        /// <summary>
        /// True if either the stored flag or the optional custom check says ads were removed.
        /// </summary>
        public bool HasRemoveAds
        {
            get
            {
                if (customHasRemoveAds != null)
                {
                    return SecurePrefs.GetBool(PrefsRemoveAds) || customHasRemoveAds();
                }
                return SecurePrefs.GetBool(PrefsRemoveAds);
            }
        }

        public string RemoveAdsPrice
        {
            get
            {
                return IAPManager.Instance.GetProductCompletePrice(IAPRemoveAds);
            }
        }

        public void PurchaseRemoveAds(System.Action<IAPManager.PurchaseResult> callback)
        {
            IAPManager.Instance.Purchase(IAPRemoveAds, callback);
        }

        /// <summary>
        /// Returns true in every case. With analytics consent, the receipt is parsed as a Google
        /// Play purchase and reported to Swrve, to AppsFlyer validation and as two Tracker events.
        /// </summary>
        private bool CustomReceiptValidation(PurchaseEventArgs e)
        {
            if (AnalyticsConsent)
            {
                var googlePurchase = GooglePurchase.FromJson(e.purchasedProduct.receipt);

                if (SwrveLauncher.IsSDKInitialized)
                {
                    SwrveComponent.Instance.SDK.IapGooglePlay(
                        e.purchasedProduct.definition.id,
                        Convert.ToDouble(e.purchasedProduct.metadata.localizedPrice),
                        e.purchasedProduct.metadata.isoCurrencyCode,
                        googlePurchase.PayloadData.json,
                        googlePurchase.PayloadData.signature
                    );
                }

                if (AppsFlyerLauncher.IsLaunched)
                {
                    // Queued alongside the validation request. Only the two accessors below read
                    // or clear the queue.
                    iapValidationQueue.Add(e.purchasedProduct);
                    AppsFlyer.validateReceipt(
                        "YOUR_GOOGLE_PLAY_PUBLIC_KEY",
                        googlePurchase.PayloadData.json,
                        googlePurchase.PayloadData.signature,
                        e.purchasedProduct.metadata.localizedPrice.ToString(),
                        e.purchasedProduct.metadata.isoCurrencyCode,
                        new Dictionary<string, string>());
                }

                // The IAP.productId event feeds the AppsFlyer purchase branch of the handler in
                // Awake. player.buyIAP is logged with the last flag false.
                Tracker.Instance.Log(
                    "IAP." + e.purchasedProduct.definition.id,
                    new Dictionary<string, object>[] {
                        Tracker.PayloadBasic(),
                        Tracker.PayloadIAP(
                            e.purchasedProduct.definition.id,
                            e.purchasedProduct.metadata.isoCurrencyCode,
                            e.purchasedProduct.metadata.localizedPrice,
                            true
                        )
                    });

                Tracker.Instance.Log(
                    "player.buyIAP",
                    new Dictionary<string, object>[] {
                        Tracker.PayloadBasic(),
                        Tracker.PayloadIAP(
                            e.purchasedProduct.definition.id,
                            e.purchasedProduct.metadata.isoCurrencyCode,
                            e.purchasedProduct.metadata.localizedPrice,
                            false
                        )
                    });
            }

            return true;
        }

        private void OnInAppPurchaseInitialized(bool success)
        {
            onInAppPurchaseInitialized.Invoke(success);
        }

        /// <summary>
        /// Remove-ads is applied and saved before the thank-you popup. Subscriptions get no popup,
        /// and English text is used while Localization is not ready.
        /// </summary>
        private void OnReceiptValidated(string id)
        {
            if (id == IAPRemoveAds)
            {
                ApplyRemoveAds();
            }
            SaveProgress();

            if (!IAPManager.Instance.IsProductSubscription(id))
            {
                if (Localization.IsReady)
                {
                    new MNPopup(
                        Localization.GetText("purchase"),
                        Localization.GetText("thank_you_iap"))
                     .AddAction(Localization.GetText("ok"), delegate { })
                     .Show();
                }
                else
                {
                    new MNPopup("Purchase", "Thank you for the purchase!")
                        .AddAction("Ok", delegate { })
                        .Show();
                }
            }
        }

        /// <summary>
        /// A cancelled purchase shows nothing. Any other failure shows a popup, in English if
        /// Localization is not ready.
        /// </summary>
        private void OnPurchaseFailed(bool cancelled)
        {
            if (!cancelled)
            {
                if (Localization.IsReady)
                {
                    new MNPopup(
                        Localization.GetText("purchase"),
                        Localization.GetText("purchase_failed"))
                     .AddAction(Localization.GetText("ok"), delegate { })
                     .Show();
                }
                else
                {
                    new MNPopup(
                        "Purchase",
                        "Purchase failed... Please try again later!")
                     .AddAction("Ok", delegate { })
                     .Show();
                }
            }
        }

        public void ClearIAPValidationQueue()
        {
            iapValidationQueue.Clear();
        }

        public List<Product> GetIAPValidationQueue()
        {
            return iapValidationQueue;
        }

        /// <summary>
        /// Stores the flag, then removes the banner. Interstitials stop through the HasRemoveAds
        /// checks, while rewarded ads stay available.
        /// </summary>
        public void ApplyRemoveAds()
        {
            SecurePrefs.SetBool(PrefsRemoveAds, true);
            ApplyRemoveAdsEffect();
        }

        /// <summary>
        /// Clears the banner flags even when MAX is not initialized, so Update drops the padding on
        /// the next frame.
        /// </summary>
        public void ApplyRemoveAdsEffect()
        {
            if (MaxSdkAndroid.IsInitialized())
            {
                MaxSdkAndroid.DestroyBanner(maxBannerAdId);
            }
            isBannerAdCreated = false;
            isBannerAdLoaded = false;
            isBannerAdVisible = false;
        }

        /// <summary>
        /// Three gates apply in order: MAX initialized, no pending consent prompt, and preloading
        /// allowed. Rewarded ads load regardless of remove-ads. Interstitials and the banner load
        /// only without it, and the banner is created only while isBannerAdCreated is false.
        /// </summary>
        public void RefreshAllAds()
        {
            if (!MaxSdkAndroid.IsInitialized()) return;

            if (shouldCheckGDPR && !IsGDPRConsentConfirmed) return;

            if (!IsAllowedToPreloadAds) return;

            LoadRewardedAd();
            if (!HasRemoveAds)
            {
                LoadInterstitialAd();

                if (!isBannerAdCreated && !string.IsNullOrEmpty(maxBannerAdId))
                {
                    if (bannerAdPosition == BannerAdPosition.Bottom)
                    {
                        MaxSdkAndroid.CreateBanner(maxBannerAdId, MaxSdkBase.BannerPosition.BottomCenter);
                    }
                    else if (bannerAdPosition == BannerAdPosition.Top)
                    {
                        MaxSdkAndroid.CreateBanner(maxBannerAdId, MaxSdkBase.BannerPosition.TopCenter);
                    }
                    MaxSdkAndroid.ShowBanner(maxBannerAdId);
                    isBannerAdCreated = true;
                }
            }
        }

        public void LoadInterstitialAd()
        {
            LoadInterstitialAd(false);
        }

        /// <summary>
        /// force reloads even when an ad is already cached. The dismiss and close handlers use it
        /// to fetch the next ad.
        /// </summary>
        public void LoadInterstitialAd(bool force)
        {
            if (!MaxSdkAndroid.IsInterstitialReady(maxInterstitialAdUnitId) || force)
            {
                MaxSdkAndroid.LoadInterstitial(maxInterstitialAdUnitId);
            }
        }

        public void LoadRewardedAd()
        {
            LoadRewardedAd(false);
        }

        public void LoadRewardedAd(bool force)
        {
            if (!MaxSdkAndroid.IsRewardedAdReady(maxRewardedAdUnitId) || force)
            {
                MaxSdkAndroid.LoadRewardedAd(maxRewardedAdUnitId);
            }
        }

        public bool IsRewardedAdAvailable
        {
            get
            {
                return MaxSdkAndroid.IsRewardedAdReady(maxRewardedAdUnitId);
            }
        }

        /// <summary>
        /// Runs the stored callback once and clears it, then logs player.interstitial, which drives
        /// the AppsFlyer interstitial milestones in Awake.
        /// </summary>
        private void Max_OnInterstitialDismissedEvent(string adUnitId)
        {
            isWatchingAd = false;
            LoadInterstitialAd(true);

            if (interstitialAdCallback != null)
            {
                interstitialAdCallback();
                interstitialAdCallback = null;
            }

            Tracker.Instance.Log(
                "player.interstitial",
                new Dictionary<string, object>[] {
                    Tracker.PayloadBasic(),
                    Tracker.PayloadInterstitial()
                });

            Debug.Log("Max_OnInterstitialDismissedEvent " + adUnitId);
        }

        /// <summary>
        /// The reward runs only if the reward event came before the close. The callback is dropped
        /// either way, so a later ad cannot fire it.
        /// </summary>
        private void Max_OnRewardedVideoClosedEvent(string adUnitId)
        {
            if (rewardedAdSuccess)
            {
                if (rewardedAdCallback != null)
                {
                    rewardedAdCallback();
                }
                rewardedAdSuccess = false;
            }
            rewardedAdCallback = null;
            isWatchingAd = false;
            LoadRewardedAd(true);
            Debug.Log("Max_OnRewardedVideoClosedEvent " + adUnitId);
        }

        /// <summary>
        /// Clears the watching flag and forces a fresh load.
        /// </summary>
        private void Max_OnRewardedVideoExpiredEvent(string adUnitId)
        {
            isWatchingAd = false;
            LoadRewardedAd(true);
            Debug.Log("Max_OnRewardedVideoExpiredEvent " + adUnitId);
        }

        /// <summary>
        /// Only marks success and logs player.watchVideo with the stored source. The reward
        /// callback waits for the close event.
        /// </summary>
        private void Max_OnRewardedVideoReceivedRewardEvent(string adUnitId, MaxSdkBase.Reward reward)
        {
            rewardedAdSuccess = true;

            Tracker.Instance.Log(
                "player.watchVideo",
                new Dictionary<string, object>[] {
                        Tracker.PayloadBasic(),
                        Tracker.PayloadWatchVideo(
                            rewardedAdSource
                        ),
                });

            Debug.Log("Max_OnRewardedVideoReceivedRewardEvent " + adUnitId);
        }

        /// <summary>
        /// Schedules another load in five seconds through Unity's name-based Invoke.
        /// </summary>
        private void Max_OnRewardedVideoFailedEvent(string adUnitId, int errorCode)
        {
            isWatchingAd = false;
            Invoke("LoadRewardedAd", 5f);
            Debug.Log("Max_OnRewardedVideoFailedEvent " + adUnitId + " " + errorCode);
        }

        private void Max_OnRewardedVideoLoadedEvent(string adUnitId)
        {
            Debug.Log("Max_OnRewardedVideoLoadedEvent " + adUnitId);
        }

        private void Max_OnRewardedVideoShownEvent(string adUnitId)
        {
            isWatchingAd = true;
            Debug.Log("Max_OnRewardedVideoShownEvent " + adUnitId);
        }

        private void Max_OnInterstitialLoadedEvent(string adUnitId)
        {
            Tracker.Instance.Log(
                "player.requestInterstitial",
                new Dictionary<string, object>[] {
                    Tracker.PayloadBasic(),
                    Tracker.PayloadRequestInterstitial(),
                });

            Debug.Log("Max_OnInterstitialLoadedEvent " + adUnitId);
        }

        private void Max_OnInterstitialShownEvent(string adUnitId)
        {
            isWatchingAd = true;
            Debug.Log("Max_OnInterstitialShownEvent " + adUnitId);
        }

        private void Max_OnInterstitialLoadFailedEvent(string adUnitId, int errorCode)
        {
            // Retries the interstitial load in five seconds through the name-based Invoke.
            Invoke("LoadInterstitialAd", 5f);
            Debug.Log("Max_OnInterstitialLoadFailedEvent " + adUnitId + " " + errorCode);
        }

        /// <summary>
        /// Subscribed to banner loads. An id equal to the interstitial unit is passed to the
        /// interstitial handler. A banner that loads after remove-ads was bought is hidden and its
        /// flags cleared, so it cannot pad the screen.
        /// </summary>
        private void Max_OnAdLoadedEvent(string adUnitId)
        {
            if (adUnitId == maxInterstitialAdUnitId)
            {
                Max_OnInterstitialLoadedEvent(adUnitId);
                return;
            }
            isBannerAdLoaded = true;
            isBannerAdVisible = true;
            if (HasRemoveAds)
            {
                HideBannerAd(adUnitId);
                isBannerAdCreated = false;
                isBannerAdLoaded = false;
                isBannerAdVisible = false;
            }
            Debug.Log("Max_OnAdLoadedEvent " + adUnitId);
        }

        /// <summary>
        /// Clearing loaded and visible removes the banner padding on the next Update.
        /// </summary>
        private void Max_OnAdFailedEvent(string adUnitId, int errorCode)
        {
            isBannerAdLoaded = false;
            isBannerAdVisible = false;
            Debug.Log("Max_OnAdFailedEvent " + adUnitId + " " + errorCode);
        }

        public bool IsInterstitialAdAvailable
        {
            get
            {
                return MaxSdkAndroid.IsInterstitialReady(maxInterstitialAdUnitId);
            }
        }

        public bool IsBannerAdLoaded
        {
            get { return isBannerAdLoaded; }
        }

        public void ShowInterstitialAd()
        {
            ShowInterstitialAd(delegate { });
        }

        public void ShowInterstitialAd(System.Action callback)
        {
            if (String.IsNullOrEmpty(maxInterstitialAdUnitId)) return;
            ShowInterstitialAd(maxInterstitialAdUnitId, callback);
        }

        /// <summary>
        /// With remove-ads, the callback runs at once. Otherwise the counter or timer decides. When
        /// it is time but no ad is ready, the counter stays at or above the repeat count, so every
        /// following call tries again.
        /// </summary>
        public void ShowInterstitialAd(string unitId, Action callback)
        {
            if (HasRemoveAds)
            {
                if (callback != null) callback();
                return;
            }

            // local-based setup
            var isTimeToShowInterstitial = false;
            if (interstitialMethod == InterstitialMethod.Counter)
            {
                // The first-call branch shows at once, but after Awake the counter is 0 and this
                // branch is skipped.
                if (interstitialAdCounter == -1)
                {
                    isTimeToShowInterstitial = true;
                    interstitialAdCounter = 0;
                }

                if (!isTimeToShowInterstitial)
                {
                    // With a repeat of 3, the counter goes 1, 2, 3. The third call shows if an ad
                    // is ready and resets the counter to 0.
                    interstitialAdCounter++;
                    if (interstitialAdCounter >= RemoteVars.Get<int>("ads", "interstitial_repeat"))
                    {
                        if (IsInterstitialAdAvailable)
                        {
                            isTimeToShowInterstitial = true;
                            interstitialAdCounter = 0;
                        }
                    }
                }
            }
            else if (interstitialMethod == InterstitialMethod.Timer)
            {
                if (interstitialAdLastShown == -1)
                {
                    isTimeToShowInterstitial = true;
                    interstitialAdLastShown = Time.unscaledTime;
                }

                if (!isTimeToShowInterstitial)
                {
                    // With a delay of 60 and the last ad at 100 s, a call at 150 s waits. A call
                    // at 161 s shows, if an ad is loaded, and restarts the timer.
                    var elapsedTime = Time.unscaledTime - interstitialAdLastShown;
                    if (elapsedTime >= RemoteVars.Get<float>("ads", "interstitial_delay"))
                    {
                        if (IsInterstitialAdAvailable)
                        {
                            isTimeToShowInterstitial = true;
                            interstitialAdLastShown = Time.unscaledTime;
                        }
                    }
                }
            }

            if (isTimeToShowInterstitial)
            {
                isWatchingAd = true;

                // Availability is checked again because the first-call branches above never
                // checked it.
                if (IsInterstitialAdAvailable)
                {
                    interstitialAdCallback = callback;
                    MaxSdkAndroid.ShowInterstitial(unitId);
                    return;
                }
            }

            // No ad is shown, so the caller's flow goes on at once.
            if (callback != null) callback();
        }

        public void ShowRewardedAd()
        {
            ShowRewardedAd(delegate { Debug.Log("Rewarded ads success"); }, "test");
        }

        /// <summary>
        /// When no ad is loaded, a network error popup is shown instead, and the callback does not
        /// run.
        /// </summary>
        public void ShowRewardedAd(System.Action callback, string source)
        {
            if (!IsRewardedAdAvailable)
            {
                if (Localization.IsReady)
                {
                    new MNPopup(
                        Localization.GetText("whoops"),
                        Localization.GetText("rewarded_ad_error"))
                     .AddAction(Localization.GetText("ok"), delegate { })
                     .Show();
                }
                else
                {
                    new MNPopup(
                        "Whoops!",
                        "We are having trouble connecting to the network.\nPlease check your connection or try again later.")
                     .AddAction("Ok", delegate { })
                     .Show();
                }
                return;
            }
            ShowRewardedAd(maxRewardedAdUnitId, callback, source);
        }

        /// <summary>
        /// Resets success before showing, so a reward from an earlier ad cannot satisfy this one.
        /// </summary>
        public void ShowRewardedAd(string unitId, Action callback, string source)
        {
            rewardedAdSuccess = false;
            rewardedAdCallback = callback;
            rewardedAdSource = source;
            isWatchingAd = true;
            if (MaxSdkAndroid.IsRewardedAdReady(unitId))
            {
                MaxSdkAndroid.ShowRewardedAd(unitId);
            }
        }

        /// <summary>
        /// The visible flag is raised only if a banner has loaded and ads were not removed. Update
        /// uses it to add the padding.
        /// </summary>
        public void ShowBannerAd()
        {
            if (MaxSdkAndroid.IsInitialized())
            {
                ShowBannerAd(maxBannerAdId);
            }
            if (!HasRemoveAds && isBannerAdLoaded)
            {
                isBannerAdVisible = true;
            }
        }

        public void ShowBannerAd(string unitId)
        {
            MaxSdkAndroid.ShowBanner(unitId);
        }

        /// <summary>
        /// With remove-ads the visible flag is left alone, because ApplyRemoveAdsEffect has already
        /// cleared it.
        /// </summary>
        public void HideBannerAd()
        {
            if (MaxSdkAndroid.IsInitialized())
            {
                HideBannerAd(maxBannerAdId);
            }
            if (!HasRemoveAds)
            {
                isBannerAdVisible = false;
            }
        }

        public void HideBannerAd(string unitId)
        {
            MaxSdkAndroid.HideBanner(unitId);
        }

        /// <summary>
        /// Ignored silently before Awake creates the haptic manager, or when vibration is off.
        /// </summary>
        public void TriggerTaptic(float power)
        {
            if (hapticManager == null) return;

            if (SecurePrefs.GetBool(PrefsVibration))
            {
                hapticManager.Execute(power);
            }
        }

        /// <summary>
        /// An argument containing :// is used as the store address as it is. Anything else is
        /// treated as a package id and appended to the Play Store details address.
        /// </summary>
        public void ShowRateUs(string urlOrAppId, string title, string message, string rateUs, string decline, string remind, MNPopup.MNPopupAction rateUsCallback, MNPopup.MNPopupAction declineCallback, MNPopup.MNPopupAction remindCallback, MNPopup.MNPopupAction dismissCallback)
        {
            MNRateUsPopup rateUsPopup = new MNRateUsPopup(title, message, rateUs, decline, remind);
            rateUsPopup.SetAndroidAppUrl(urlOrAppId.Contains("://") ? urlOrAppId : "https://play.google.com/store/apps/details?id=" + urlOrAppId);
            rateUsPopup.AddRateUsListener(rateUsCallback);
            rateUsPopup.AddDeclineListener(declineCallback);
            rateUsPopup.AddRemindListener(remindCallback);
            rateUsPopup.AddDismissListener(dismissCallback);
            rateUsPopup.Show();
        }

        #region Timed Events
        /// <summary>
        /// Registers start and finish defaults in Unix seconds for a collection. Remote values
        /// loaded later replace them, and with both at 0 the event is never active now.
        /// </summary>
        public void ScheduleRemoteEvent(string collection, long startTest = 0, long finishTest = 0)
        {
            RemoteVars.Add(collection, "start", startTest);
            RemoteVars.Add(collection, "finish", finishTest);
        }

        /// <summary>
        /// An empty collection returns DateTime.MinValue. IsRemoteEventActive then fails its upper
        /// bound and returns false.
        /// </summary>
        public DateTime GetRemoteEventStartDate(string collection)
        {
            if (string.IsNullOrEmpty(collection)) return default(DateTime);

            var startTimestamp = RemoteVars.Get<long>(collection, "start");
            return UnixDate.AddSeconds(startTimestamp);
        }

        public DateTime GetRemoteEventExpiredDate(string collection)
        {
            if (string.IsNullOrEmpty(collection)) return default(DateTime);

            var finishTimestamp = RemoteVars.Get<long>(collection, "finish");
            return UnixDate.AddSeconds(finishTimestamp);
        }

        public bool IsRemoteEventActive(string collection)
        {
            var now = DateTime.UtcNow;
            return now >= GetRemoteEventStartDate(collection) && now <= GetRemoteEventExpiredDate(collection);
        }

        /// <summary>
        /// Clamped to zero after expiry. A finish time one hour ahead gives a duration of one hour.
        /// </summary>
        public TimeSpan GetRemoteEventDuration(string collection)
        {
            var expiredAt = GetRemoteEventExpiredDate(collection);
            var duration = expiredAt - DateTime.UtcNow;
            if (duration.Ticks < 0)
            {
                duration = new TimeSpan(0);
            }
            return duration;
        }
        #endregion

        #region system info helper
        /// <summary>
        /// Uses the 160-dpi dp convention, so 50 dp at 320 dpi is 100 px. If Screen.dpi reports 0,
        /// PxToDp gives infinity, Update picks 90 dp, and DpToPx turns that into 0 px.
        /// </summary>
        float DpToPx(float dp)
        {
            return dp * (Screen.dpi / 160f);
        }

        float PxToDp(float px)
        {
            return px * (160f / Screen.dpi);
        }

        /// <summary>
        /// The diagonal comes from Pythagoras on width and height in inches. For example, 1080 by
        /// 1920 at 480 dpi is 2.25 by 4 inches, about 4.59 inches diagonal.
        /// </summary>
        public float ScreenSizeInInches()
        {
            var screenWidthInches = Screen.width / Screen.dpi;
            var screenHeightInches = Screen.height / Screen.dpi;
            var diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidthInches, 2) + Mathf.Pow(screenHeightInches, 2));
            return diagonalInches;
        }

        /// <summary>
        /// A diagonal of 7 inches or more counts as a tablet.
        /// </summary>
        public bool IsTablet()
        {
            return ScreenSizeInInches() >= 7f;
        }

        /// <summary>
        /// Parses the three characters after the first hyphen of the OS string, so API-28 (x)
        /// yields 28, since trailing whitespace is allowed. Without a hyphen, the first three
        /// characters are parsed. Any failure returns 0.
        /// </summary>
        public int GetAndroidAPILevel()
        {
            try
            {
                return Int32.Parse(SystemInfo.operatingSystem.Substring(SystemInfo.operatingSystem.IndexOf("-") + 1, 3));
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when vibration is switched off in settings.
        /// </summary>
        public void Vibrate()
        {
            if (!SecurePrefs.GetBool(PrefsVibration)) return;

            Handheld.Vibrate();
        }

        public void PlayClickSound()
        {
            if (soundClick != null)
            {
                AudioManager.Instance.Play(soundClick);
            }
        }

        /// <summary>
        /// Swrve listener callbacks, raised again as UnityEvents carrying the notification
        /// dictionary.
        /// </summary>
        public void OnNotificationReceived(Dictionary<string, object> notificationJson)
        {
            onPushNotificationReceived.Invoke(notificationJson);
        }

        public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
        {
            onPushNotificationOpened.Invoke(notificationJson);
        }
    }
}
