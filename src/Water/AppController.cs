/*
 * Acts as the app-wide controller, storing progress, currency, purchases and subscription state in
 * SecurePrefs under the keys declared below. OnSecurePrefsInitialized has to run before
 * prefs-backed values are used: it registers the purchasable items, seeds the coin balance and
 * player class, counts the session, restores the cached subscription flags and registers
 * remote-variable defaults. Subscription state flows from UpdateSubscription through a server
 * fetch in UpdateSubscriptionCoroutine into UpdateSubscriptionReward. Update, OnApplicationPause
 * and OnReceiptValidated decide when that refresh runs. Store receipts arrive in
 * OnReceiptValidated, which grants coins, hints and cosmetics. The remaining methods compute level
 * unlocks, build tracker payloads and open additive scenes.
 */
using DG.Tweening;
using Five;
using Albeza;
using Water.Flows;
using Water.Items;
using Stopwatch = System.Diagnostics.Stopwatch;
using System;
using System.IO;
using System.Text;
using System.Timers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

namespace Water
{
    /// <summary>
    /// Reached through Singleton&lt;AppController&gt;.Instance; several members below read the same
    /// SecurePrefs keys, so each key has one meaning across the whole class.
    /// </summary>
    public class AppController : Singleton<AppController>
    {
        /// <summary>
        /// Resource folder prefixes used with Resources.Load; LoadLevel and GetLevelCount combine
        /// ResourcesLevelsPath with a level class name, e.g. Levels/ plus main gives the folder
        /// holding the level_N assets and the count asset.
        /// </summary>
        public const string ResourcesLevelsPath = "Levels/";
        public const string ResourcesViewsPath = "Views/";
        public const string ResourcesItemsPath = "Items/";
        public const string ResourcesItemsChallengesPath = "Items/Challenges/";
        public const string ResourcesCosmeticsGlassPath = "Cosmetics/Glasses/";
        public const string ResourcesCosmeticsFacePath = "Cosmetics/Faces/";
        public const string ResourcesCosmeticsPencilPath = "Cosmetics/Pencils/";
        /// <summary>
        /// Bundled thumbnails for main levels live here; GetLevelPreview falls back to them only
        /// when no saved PNG exists in the persistent data path.
        /// </summary>
        public const string ThumbnailPath = "Levels/main/Thumbs/";
        /// <summary>
        /// SecurePrefs keys holding a true flag once the matching bundle's contents were granted;
        /// OnReceiptValidated checks them so a repeated receipt does not grant coins and hints
        /// twice, and HasBoughtAllBundles reads all four.
        /// </summary>
        public const string IAPBundle1Bought = "iap_bundle_1";
        public const string IAPBundleStarterBought = "iap_bundle_starter";
        public const string IAPBundleSuperBought = "iap_bundle_super";
        public const string IAPBundleSnowBought = "iap_bundle_snow";
        /// <summary>
        /// File-name prefix for saved level previews; level 12 with this prefix is stored as
        /// thumbs_12.png in the persistent data path.
        /// </summary>
        public const string DefaultThumbnailPrefix = "thumbs_";
        /// <summary>
        /// Keys for SecurePrefs values; renaming any of them makes existing installs lose whatever
        /// was stored under the old name.
        /// </summary>
        public const string PlayerClassPrefsKey = "player_class";
        public const string RatePrefsKey = "rate";
        public const string RateCounterPrefsKey = "rate_counter";
        public const string SessionOrderPrefsKey = "session_order";
        public const string PromoOrderPrefsKey = "promo_order";
        public const string CloudDataPrefsKey = "data";
        public const string FreePrizeTutorialPrefsKey = "free_prize_tutorial";
        public const string FreePrizeCyclePrefsKey = "free_prize_cycle";
        public const string FreePrizeCycleIndexPrefsKey = "free_prize_cycle_index";
        public const string TutorialStarsPrefsKey = "tutorial_stars";
        public const string TutorialChallengesPrefsKey = "tutorial_challenges";
        public const string LanguagePrefsKey = "language";
        /// <summary>
        /// Subscription keys: the current product id, whether the server answered at least once,
        /// the last server redeem day handed out, pending daily coins and hints, the subscribing
        /// flag cached between sessions, the app version at first subscription, a
        /// has-ever-subscribed flag and a trial flag.
        /// </summary>
        public const string SubscriptionCurrentIdPrefsKey = "happy_subscription_current_id";
        public const string SubscriptionAvailablePrefsKey = "happy_subscription_available";
        public const string SubscriptionRedeemDayPrefsKey = "happy_subscription_redeem_day";
        public const string SubscriptionRewardCoinsPrefsKey = "happy_subscription_reward_coins";
        public const string SubscriptionRewardHintsPrefsKey = "happy_subscription_reward_hints";
        public const string SubscriptionIsSubscribingPrefsKey = "happy_subscription_is_subscribing";
        public const string SubscriptionVersionSubscribedPrefsKey = "happy_subscription_version_subscribed";
        public const string SubscriptionSubscribedPrefsKey = "happy_subscription_subscribed";
        public const string SubscriptionTrialPrefsKey = "happy_subscription_trial";
        public const string EventIdPopupShown = "event_id_popup_shown";
        public const string BundleIdPopupShown = "bundle_id_popup_shown";
        /// <summary>
        /// Chapters are runs of ten levels (1 to 10, 11 to 20 and so on); each chapter after the
        /// first needs 24 more total stars, so chapter 3 requires 48 stars (see
        /// GetStarsNeededInChapter).
        /// </summary>
        public const int LevelsPerChapter = 10;
        public const int StarsNeededEachChapter = 24;

        // Tracker
        public const string TkCoinSpend = "tracker_coin_spend";
        /// <summary>
        /// SecurePrefs counters reported as user properties in Start; the coin and hint counters
        /// are incremented by AddCoins and AddHints according to the reason string, TkOpenStore by
        /// OpenShop and TkClickNoAds by ShowRewardedAd.
        /// </summary>
        public const string TkCoinFromIAP = "tracker_coin_from_iap";
        public const string TkCoinFromSpin = "tracker_coin_from_spin";
        public const string TkCoinFromVideoStore = "tracker_coin_from_video_store";
        public const string TkHintUsage = "tracker_hint_usage";
        public const string TkHintFromIAP = "tracker_hint_from_iap";
        public const string TkHintFromSpin = "tracker_hint_from_spin";
        public const string TkClickNoAds = "tracker_click_no_ads";
        public const string TkOpenStore = "tracker_open_store";
        public const string TkSpinWheelIcon = "tracker_spinwheel_icon";
        public const string TkSpinWheelPush = "tracker_spinwheel_push";
        public const string TkSpinWheelWatch = "tracker_spinwheel_watch";
        public const string TkSpinWheelAgainPush = "tracker_spinwheel_again_push";
        public const string TkSpinWheelAgainWatch = "tracker_spinwheel_again_watch";
        public const string TkGachaIcon = "tracker_gacha_icon";
        public const string TkGachaPush = "tracker_gacha_push";
        public const string TkGachaWatch = "tracker_gacha_watch";
        public const string TkGachaAgainPush = "tracker_gacha_again_push";
        public const string TkGachaAgainWatch = "tracker_gacha_again_watch";
        public const string TkCollectStarIcon = "tracker_collect_star_icon";
        public const string TkCollectStarPush = "tracker_collect_star_push";
        public const string TkCollectStarWatch = "tracker_collect_star_watch";
        public const string TkWaterPrizeIcon = "tracker_water_prize_icon";
        public const string TkWaterPrizePush = "tracker_water_prize_push";
        public const string TkWaterPrizeWatch = "tracker_water_prize_watch";
        public const string TkGlassPrizeIcon = "tracker_glass_prize_icon";
        public const string TkGlassPrizePush = "tracker_glass_prize_push";
        public const string TkGlassPrizeWatch = "tracker_glass_prize_watch";
        public const string TkPencilPrizeIcon = "tracker_pencil_prize_icon";
        public const string TkPencilPrizePush = "tracker_pencil_prize_push";
        public const string TkPencilPrizeWatch = "tracker_pencil_prize_watch";
        public const string TkStoreVideoIcon = "tracker_store_video_icon";
        public const string TkStoreVideoPush = "tracker_store_video_push";
        public const string TkStoreVideoWatch = "tracker_store_video_watch";
        public const string TkHomePush = "tracker_home_push";
        public const string TkCollectionPush = "tracker_collection_push";
        public const string TkSkipLevelPush = "tracker_skip_level_push";
        public const string TkSkipLevelWatch = "tracker_skip_level_watch";
        public const string TkHintPush = "tracker_hint_push";
        public const string TkHintWatch = "tracker_hint_watch";

        public const string IAPSubscriptionServerURL = "https://subscription-server.example";
        /// <summary>
        /// Store product suffixes; IapId prefixes them with the application identifier when
        /// registering items, and OnReceiptValidated strips that prefix again before comparing
        /// against them.
        /// </summary>
        public const string IAPSubscriptionWeekly = "subscription.happy.weekly";
        public const string IAPSubscriptionMonthly = "subscription.happy.monthly";
        public const string IAPSubscriptionYearly = "subscription.happy.yearly";
        public const string IAPBundleStarter = "bundle.starter";
        public const string IAPBundleSuper = "bundle.super";
        public const string IAPBundleDracula = "bundle.dracula";
        public const string IAPBundleFrankenstein = "bundle.frankenstein";
        public const string IAPBundlePumpkin = "bundle.pumpkin";
        public const string IAPBundleGingerbread = "bundle.gingerbread";
        public const string IAPBundleGrinch = "bundle.grinch";
        public const string IAPBundleRudolph = "bundle.rudolph";
        public const string IAPBundleSanta = "bundle.santa";
        public const string IAPBundleSnowman = "bundle.snowman";
        public const string IAPBundleSnow = "bundle.snow";
        public const string IAPBundleValentine = "bundle.valentine";

        /// <summary>
        /// The numeric values are what RenewFreePrizeCycle writes into the stored cycle string and
        /// GetCurrentFreePrizeType parses back, so renumbering would change the meaning of cycles
        /// already saved on devices.
        /// </summary>
        public enum FreePrizeType
        {
            Gacha = 0,
            GachaBall = 1,
            CosmeticWater = 2,
            CosmeticGlass = 3,
            CosmeticPen = 4
        }

        /// <summary>
        /// Eighteen slots: twelve Gacha, three GachaBall and one each of the three cosmetic types,
        /// so one full pass through a shuffled cycle hands out prizes in exactly those proportions.
        /// </summary>
        public static FreePrizeType[] freePrizeCycleTemplate = new FreePrizeType[]
        {
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.Gacha,
            FreePrizeType.GachaBall,
            FreePrizeType.GachaBall,
            FreePrizeType.GachaBall,
            FreePrizeType.CosmeticWater,
            FreePrizeType.CosmeticGlass,
            FreePrizeType.CosmeticPen
        };

        public AudioClip soundClick;
        public Localization localization;

        /// <summary>
        /// Time.time of the last completed rewarded ad. Starting at -60 means that at launch
        /// Time.time - (-60) is at least 60, which is not below the default rewarded_delay of 60,
        /// so ShowInterstitialAd is not blocked during the first minute.
        /// </summary>
        private float lastRewardedAdWatched = -60f;

        /// <summary>
        /// Number of main levels, read from the bundled count asset in Awake.
        /// </summary>
        private int levelCount;
        /// <summary>
        /// 0 normally; set to 1 on the first prefs initialisation when the player is already past
        /// level 1, after which GetCurrentFreePrizeType steps it 1 to 2 to 0 to give a cosmetic and
        /// then a GachaBall prize. It is kept only in memory, not in prefs.
        /// </summary>
        private int isOldUser;

        private string subscriptionId;
        private bool isSubscribing;
        /// <summary>
        /// These three are only assigned while UpdateSubscriptionReward finds an active plan, so
        /// after a subscription ends they keep the last values seen.
        /// </summary>
        private TimeSpan subscriptionRemainingTime;
        private DateTime subscriptionExpiredDate;
        /// <summary>
        /// Starts at the enum default, Update, until the first fetch resolves it to Ready or Error.
        /// </summary>
        private SubscriptionInfoState subscriptionInfoState;
        public SubscriptionInfoState CurrentSubscriptionInfoState
        {
            get
            {
                return subscriptionInfoState;
            }
        }
        /// <summary>
        /// Non-null while a server fetch is running; UpdateSubscription returns early in that case
        /// so only one fetch runs at a time.
        /// </summary>
        private Coroutine updateSubscriptionCoroutine;
        /// <summary>
        /// DateTime.UtcNow.Ticks of the last successful fetch and of the last automatic retry after
        /// an error; both start at 0, so the first check against either one sees a very long
        /// elapsed time.
        /// </summary>
        private long updateSubscriptionLastUpdated;
        private long updateSubscriptionLastRetried;
        /// <summary>
        /// Last server answer: d is compared with the stored redeem day to decide whether a new
        /// daily reward is due, and r is the number of seconds the answer stays valid.
        /// </summary>
        private SubscriptionInfoData subscriptionInfoData;

        /// <summary>
        /// Field names match the JSON keys parsed by JsonUtility in UpdateSubscriptionCoroutine, so
        /// renaming d or r stops them from being filled.
        /// </summary>
        [Serializable]
        public struct SubscriptionInfoData
        {
            public long d; // redeemDate
            public long r; // cacheLife
        }

        [Serializable]
        public struct SubscriptionReward
        {
            public long coins;
            public long hints;
        }

        /// <summary>
        /// Requested is an alias with the same value as Update, so both names compare equal;
        /// Update, OnApplicationPause and UpdateSubscription only branch on Ready and Error.
        /// </summary>
        public enum SubscriptionInfoState
        {
            Update,
            Requested = Update,
            Error,
            Ready
        }

        /// <summary>
        /// Builds a full store product id by prefixing the application identifier and a dot, e.g.
        /// coins.1 becomes &lt;identifier&gt;.coins.1; receipt handling and the IAP payload handler
        /// undo this by removing that prefix.
        /// </summary>
        public static string IapId(string id)
        {
            return Application.identifier + '.' + id;
        }

        /// <summary>
        /// Incremented once per prefs initialisation in OnSecurePrefsInitialized;
        /// ShowInterstitialAd compares it with interstitial/min_session.
        /// </summary>
        public long SessionOrder { get { return SecurePrefs.GetLong(SessionOrderPrefsKey); } }

        public int LevelCount { get { return levelCount; } }

        /// <summary>
        /// Rounded up, so a partial last chapter counts: 95 levels give 95 / 10 = 9.5, which
        /// becomes 10 chapters.
        /// </summary>
        public int ChapterCount { get { return Mathf.CeilToInt(levelCount / (float) LevelsPerChapter); } }

        /// <summary>
        /// Reading this can write prefs, since GetLevelCurrent stores 1 when the stored current
        /// level is 0.
        /// </summary>
        public long CurrentLevel { get { return GetLevelCurrent("main"); } }

        /// <summary>
        /// Sum of best star counts over main levels, maintained by CompleteLevel; chapter unlocks
        /// and the maxStar user property compare against it.
        /// </summary>
        public long CurrentStars { get { return SecurePrefs.GetLong("star"); } }

        public long Coins { get { return SecurePrefs.GetLong("coins"); } }

        public long Hints { get { return SecurePrefs.GetLong("hints"); } }

        public bool HasBoughtBundle1 { get { return SecurePrefs.GetBool(IAPBundle1Bought); } }

        public bool HasBoughtBundleStarter { get { return SecurePrefs.GetBool(IAPBundleStarterBought); } }

        public bool HasBoughtBundleSuper { get { return SecurePrefs.GetBool(IAPBundleSuperBought); } }

        public bool HasBoughtBundleSnow { get { return SecurePrefs.GetBool(IAPBundleSnowBought); } }

        /// <summary>
        /// OpenShop reads this to move past the first shop tab once all four bought flags are set.
        /// </summary>
        public bool HasBoughtAllBundles
        {
            get
            {
                return HasBoughtBundle1 && HasBoughtBundleStarter && HasBoughtBundleSuper && HasBoughtBundleSnow;
            }
        }

        public string SubscriptionId
        {
            get
            {
                // Never returns null: the field is null until OnSecurePrefsInitialized reads the
                // stored id, and a null is replaced with an empty string here.
                if (subscriptionId == null)
                {
                    subscriptionId = string.Empty;
                }
                return subscriptionId;
            }
        }

        public bool IsSubscribing
        {
            get
            {
                return isSubscribing;
            }
        }

        public DateTime SubscriptionNextRedeemDate
        {
            get
            {
                // Absolute UTC moment at which the cached server answer expires;
                // OnApplicationPause compares it with the subscription expiry before scheduling a
                // reminder.
                return DateTime.UtcNow.Add(SubscriptionNextRedeemDuration);
            }
        }

        public TimeSpan SubscriptionNextRedeemDuration
        {
            get
            {
                // Remaining validity of the cached answer: r seconds in ticks minus the ticks
                // elapsed since the last successful fetch. With r = 3600 and a fetch 600 seconds
                // ago the result is 3000 seconds; once it turns negative, Update forces a new
                // fetch while the state is Ready.
                return new TimeSpan(subscriptionInfoData.r * TimeSpan.TicksPerSecond - (DateTime.UtcNow.Ticks - updateSubscriptionLastUpdated));
            }
        }

        public TimeSpan SubscriptionRemainingTime
        {
            get
            {
                return subscriptionRemainingTime;
            }
        }

        /// <summary>
        /// Set by UpdateSubscriptionReward once a free trial or introductory price period was seen
        /// on an active plan.
        /// </summary>
        public bool HasSubscribedTrial
        {
            get
            {
                return SecurePrefs.GetBool(SubscriptionTrialPrefsKey);
            }
        }

        public float CoinMultiplier
        {
            get
            {
                // Only active subscribers get the remote multiplier (registered default 1.3);
                // everyone else gets 1.
                if (isSubscribing)
                {
                    return RemoteVars.Get<float>("happy_subscription", "coins_multiplier");
                }
                return 1;
            }
        }

        public bool IsSubscriptionEnabled
        {
            get
            {
                // Enabled when the remote switch is 1 and the server has answered at least once on
                // this device, or regardless of both once the player has ever subscribed, because
                // SubscriptionSubscribedPrefsKey is set true and never cleared in this class.
                return (RemoteVars.Get<int>("happy_subscription", "enabled") == 1 && SecurePrefs.GetBool(SubscriptionAvailablePrefsKey))
                    || SecurePrefs.GetBool(SubscriptionSubscribedPrefsKey);
            }
        }

        public bool IsChallengeEnabled
        {
            get
            {
                return RemoteVars.Get<int>("ui", "challenge_enabled") == 1;
            }
        }

        /// <summary>
        /// base.Awake runs first so the Singleton setup is done before the level count is read;
        /// GetLevelCount throws if the count asset is missing or not a plain integer, which would
        /// stop Awake at that point.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            levelCount = GetLevelCount("main");
        }

        /// <summary>
        /// Subscribes to store, tracker and remote-variable events; the handlers read prefs only
        /// when they fire, not at registration.
        /// </summary>
        void Start()
        {
            // Only one touch is processed, so a second finger cannot act alongside the first.
            Input.multiTouchEnabled = false;

            // Every validated store receipt is routed into OnReceiptValidated.
            IAPManager.Instance.onReceiptValidated += OnReceiptValidated;

            Tracker.onEventLogged += (eventId, payload) =>
            {
                // Matches the events CompleteLevel logs as unlockLevel.<level>; for unlockLevel.12
                // the split gives unlockLevel and 12, and 12 is sent as the achieved level. Ids
                // without a dot are skipped by the length check.
                if (eventId.StartsWith("unlockLevel"))
                {
                    string[] splittedText = eventId.Split('.');
                    if (splittedText.Length >= 2)
                    {
                        string level = splittedText[1];
                        Facebook.Unity.FB.LogAppEvent(Facebook.Unity.AppEventName.AchievedLevel, 0, new Dictionary<string, object>() { { Facebook.Unity.AppEventParameterName.Level, level } });
                        UnityEngine.Debug.Log("AppEventName.AchievedLevel " + level);
                    }
                }
            };

            Tracker.onUserPropertiesUpdated += (userProperties) =>
            {
                // Rebuilds the full property set from prefs each time properties are requested, so
                // the reported values match the stored counters at that moment.
                userProperties["user.level"] = CurrentLevel.ToString();
                userProperties["user.coinCurrent"] = Coins.ToString();
                userProperties["user.coinSpend"] = SecurePrefs.GetLong(TkCoinSpend).ToString();
                userProperties["user.coinFromIAP"] = SecurePrefs.GetLong(TkCoinFromIAP).ToString();
                userProperties["user.coinFromSpin"] = SecurePrefs.GetLong(TkCoinFromSpin).ToString();
                userProperties["user.coinFromVideoStore"] = SecurePrefs.GetLong(TkCoinFromVideoStore).ToString();
                userProperties["user.hint"] = Hints.ToString();
                userProperties["user.hintUsage"] = SecurePrefs.GetLong(TkHintUsage).ToString();
                userProperties["user.hintFromIAP"] = SecurePrefs.GetLong(TkHintFromIAP).ToString();
                userProperties["user.hintFromSpin"] = SecurePrefs.GetLong(TkHintFromSpin).ToString();
                userProperties["user.totalStar"] = CurrentStars.ToString();
                userProperties["user.clickNoAds"] = SecurePrefs.GetLong(TkClickNoAds).ToString();
                userProperties["user.ui.openStore"] = SecurePrefs.GetLong(TkOpenStore).ToString();
                userProperties["user.segmentClass"] = SecurePrefs.GetString(PlayerClassPrefsKey);
                userProperties["user.ui.spinwheelsVideo.icon"] = SecurePrefs.GetLong(TkSpinWheelIcon).ToString();
                userProperties["user.ui.spinwheelsVideo.pushIcon"] = SecurePrefs.GetLong(TkSpinWheelPush).ToString();
                userProperties["user.ui.spinwheelsVideo.watchVideo"] = SecurePrefs.GetLong(TkSpinWheelWatch).ToString();
                userProperties["user.ui.spinwheelsAgainVideo.pushIcon"] = SecurePrefs.GetLong(TkSpinWheelAgainPush).ToString();
                userProperties["user.ui.spinwheelsAgainVideo.watchVideo"] = SecurePrefs.GetLong(TkSpinWheelAgainWatch).ToString();
                userProperties["user.ui.gachaVideo.icon"] = SecurePrefs.GetLong(TkGachaIcon).ToString();
                userProperties["user.ui.gachaVideo.pushIcon"] = SecurePrefs.GetLong(TkGachaPush).ToString();
                userProperties["user.ui.gachaVideo.watchVideo"] = SecurePrefs.GetLong(TkGachaWatch).ToString();
                userProperties["user.ui.gachaAgainVideo.pushIcon"] = SecurePrefs.GetLong(TkGachaAgainPush).ToString();
                userProperties["user.ui.gachaAgainVideo.watchVideo"] = SecurePrefs.GetLong(TkGachaAgainWatch).ToString();
                userProperties["user.ui.collectStarVideo.icon"] = SecurePrefs.GetLong(TkCollectStarIcon).ToString();
                userProperties["user.ui.collectStarVideo.pushIcon"] = SecurePrefs.GetLong(TkCollectStarPush).ToString();
                userProperties["user.ui.collectStarVideo.watchVideo"] = SecurePrefs.GetLong(TkCollectStarWatch).ToString();
                userProperties["user.ui.pencilPrizeVideo.icon"] = SecurePrefs.GetLong(TkPencilPrizeIcon).ToString();
                userProperties["user.ui.pencilPrizeVideo.pushIcon"] = SecurePrefs.GetLong(TkPencilPrizePush).ToString();
                userProperties["user.ui.pencilPrizeVideo.watchVideo"] = SecurePrefs.GetLong(TkPencilPrizeWatch).ToString();
                userProperties["user.ui.waterPrizeVideo.icon"] = SecurePrefs.GetLong(TkWaterPrizeIcon).ToString();
                userProperties["user.ui.waterPrizeVideo.pushIcon"] = SecurePrefs.GetLong(TkWaterPrizePush).ToString();
                userProperties["user.ui.waterPrizeVideo.watchVideo"] = SecurePrefs.GetLong(TkWaterPrizeWatch).ToString();
                userProperties["user.ui.glassPrizeVideo.icon"] = SecurePrefs.GetLong(TkGlassPrizeIcon).ToString();
                userProperties["user.ui.glassPrizeVideo.pushIcon"] = SecurePrefs.GetLong(TkGlassPrizePush).ToString();
                userProperties["user.ui.glassPrizeVideo.watchVideo"] = SecurePrefs.GetLong(TkGlassPrizeWatch).ToString();
                userProperties["user.ui.storeVideo.icon"] = SecurePrefs.GetLong(TkStoreVideoIcon).ToString();
                userProperties["user.ui.storeVideo.pushIcon"] = SecurePrefs.GetLong(TkStoreVideoPush).ToString();
                userProperties["user.ui.storeVideo.watchVideo"] = SecurePrefs.GetLong(TkStoreVideoWatch).ToString();
                userProperties["user.ui.homePage"] = SecurePrefs.GetLong(TkHomePush).ToString();
                userProperties["user.ui.collectionIcon"] = SecurePrefs.GetLong(TkCollectionPush).ToString();
                // 1 once total stars reach three per main level, e.g. 300 stars with 100 levels;
                // anything lower reports 0.
                userProperties["user.maxStar"] = CurrentStars < LevelCount * 3 ? "0" : "1";
                userProperties["user.ui.skipLevel.pushIcon"] = SecurePrefs.GetLong(TkSkipLevelPush).ToString();
                userProperties["user.ui.skipLevel.watchVideo"] = SecurePrefs.GetLong(TkSkipLevelWatch).ToString();
                userProperties["user.ui.hint.pushIcon"] = SecurePrefs.GetLong(TkHintPush).ToString();
                userProperties["user.ui.hint.watchVideo"] = SecurePrefs.GetLong(TkHintWatch).ToString();
            };

            Tracker.onPayloadBasicCreated += (payload) =>
            {
                // Adds the current main level and star total to each basic payload the tracker
                // builds.
                payload["level"] = CurrentLevel;
                payload["currentTotalStar"] = CurrentStars;
            };

            Tracker.onPayloadIAPCreated += (payload) =>
            {
                object iapID;
                // The store id arrives with the application prefix, which is removed before
                // lookup. coins.N ids take their coin count from the iap remote group, bundle.1
                // takes both coins and hints, and every other product reports 0 for both,
                // including the cosmetic and subscription products.
                if (payload.TryGetValue("iapID", out iapID))
                {
                    string iapIdStr = (string) iapID;
                    iapIdStr = iapIdStr.Replace(Application.identifier + ".", string.Empty);
                    int coins = 0;
                    int hints = 0;
                    if(iapIdStr.StartsWith("coins."))
                        coins = RemoteVars.Get<int>("iap", iapIdStr);
                    else if (iapIdStr == "bundle.1")
                    {
                        coins = RemoteVars.Get<int>("iap", iapIdStr + ".coins");
                        hints = RemoteVars.Get<int>("iap", iapIdStr + ".hints");
                    }

                    payload["iapCoin"] = coins;
                    payload["iapHint"] = hints;
                }
            };

            // Re-evaluated each time remote variables are refreshed: interstitial_mode 0 selects
            // counter-based interstitials, and any other value (registered default 1) selects
            // timer-based ones.
            Singleton<AlbezaController>.Instance.onRemoteVarsUpdated.AddListener(() =>
            {
                if(RemoteVars.Get<int>("ads", "interstitial_mode") == 0) {
                    Singleton<AlbezaController>.Instance.interstitialMethod = AlbezaController.InterstitialMethod.Counter;
                }else{
                    Singleton<AlbezaController>.Instance.interstitialMethod = AlbezaController.InterstitialMethod.Timer;
                }
            });
        }

        /// <summary>
        /// Each frame it handles the back key and drives subscription refreshes: a Ready answer is
        /// fetched again once it expires, and an Error state is retried at most once per minute.
        /// </summary>
        void Update()
        {
            // Only when a single scene is loaded, so the quit prompt does not open while an
            // additive scene such as the shop or settings is on top.
            if (Input.GetKeyUp(KeyCode.Escape) && SceneManager.sceneCount == 1)
            {
                MNPopup popup = new MNPopup(Localization.GetText("quit"), Localization.GetText("quit_confirm"));
                popup.AddAction(Localization.GetText("no").ToUpper(), () => { });
                // Progress is saved before the process ends so the session's changes are kept.
                popup.AddAction(Localization.GetText("yes").ToUpper(), () =>
                {
                    Singleton<AlbezaController>.Instance.SaveProgress();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                });
                popup.Show();
            }

            if (Time.frameCount % 30 == 0)
            {
                System.GC.Collect();
            }

            if (CurrentSubscriptionInfoState == SubscriptionInfoState.Ready)
            {
                // Negative once r seconds have passed since the last successful fetch.
                if (SubscriptionNextRedeemDuration.Ticks < 0)
                {
                    UpdateSubscription(true);
                }
            }
            else if (CurrentSubscriptionInfoState == SubscriptionInfoState.Error)
            {
                const long maxWaitedTime = TimeSpan.TicksPerSecond * 60; // 1 min
                // updateSubscriptionLastRetried starts at 0, so the first retry after an error
                // happens on the next Update; afterwards at most one retry runs every 60 seconds.
                if (DateTime.UtcNow.Ticks - updateSubscriptionLastRetried > maxWaitedTime)
                {
                    UpdateSubscription(true);
                    updateSubscriptionLastRetried = DateTime.UtcNow.Ticks;
                }
            }
        }

        /// <summary>
        /// On pause it schedules a local reminder for the next daily bonus; on resume it clears
        /// reminders and refreshes subscription state. Both branches do nothing until the
        /// notification manager has initialized.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                if (UTNotifications.Manager.Instance.Initialized)
                {
                    // A fetch started here completes later; the reminder below is computed from
                    // the answer and expiry date already cached.
                    UpdateSubscription(false);
                    if (isSubscribing)
                    {
                        // The reminder is only scheduled if the next redeem moment falls before
                        // the subscription expires, so it is never set for a time after expiry.
                        if (SubscriptionNextRedeemDate < subscriptionExpiredDate)
                        {
                            // DateTime.Now plus the remaining validity ticks: with 3000 seconds
                            // left, the reminder is set 50 minutes from now in local time.
                            UTNotifications.Manager.Instance.ScheduleNotification(DateTime.Now.AddTicks(SubscriptionNextRedeemDuration.Ticks),
                                                                                  Application.productName,
                                                                                  "Claim your VIP daily bonus now!",
                                                                                  0);
                        }
                    }
                }
            }
            else
            {
                if (UTNotifications.Manager.Instance.Initialized)
                {
                    // Pending and shown reminders are removed on return, so a reminder scheduled
                    // at pause does not appear while the app is in use.
                    UTNotifications.Manager.Instance.CancelAllNotifications();
                    UTNotifications.Manager.Instance.HideAllNotifications();
                    // Forced for current subscribers so their redeem state is fetched again at
                    // once; others fetch only if the 30 second window has passed or the last
                    // attempt failed.
                    UpdateSubscription(isSubscribing);
                }
            }
        }

        /// <summary>
        /// Must run once SecurePrefs is ready; the rest of this class relies on the state this
        /// method restores (subscription flags, session count) and on the remote defaults it
        /// registers.
        /// </summary>
        public void OnSecurePrefsInitialized()
        {
            // Registers the purchasable products with their store ids and types: coin packs are
            // consumable, bundles non-consumable, and the weekly, monthly and yearly plans
            // subscriptions. Each id is built with IapId, matching the prefix that
            // OnReceiptValidated strips.
            Singleton<AlbezaController>.Instance.iapItems = new AlbezaController.IAPItem[]
            {
                new AlbezaController.IAPItem() { id = IapId("coins.1"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("coins.2"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("coins.3"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("coins.4"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("bundle.1"), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPSubscriptionWeekly), type = AlbezaController.IAPType.Subscription },
                new AlbezaController.IAPItem() { id = IapId(IAPSubscriptionMonthly), type = AlbezaController.IAPType.Subscription },
                new AlbezaController.IAPItem() { id = IapId(IAPSubscriptionYearly), type = AlbezaController.IAPType.Subscription },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleStarter), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleSuper), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleDracula), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleFrankenstein), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundlePumpkin), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleGingerbread), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleGrinch), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleRudolph), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleSanta), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleSnowman), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleSnow), type = AlbezaController.IAPType.NonConsumable },
                new AlbezaController.IAPItem() { id = IapId(IAPBundleValentine), type = AlbezaController.IAPType.NonConsumable }
            };

            // The ads layer asks this delegate whether ads are removed, so an active subscription
            // counts as having removed ads.
            Singleton<AlbezaController>.Instance.customHasRemoveAds = () => { return isSubscribing; };

            // Creates the coin entry with a balance of 0 on first launch by adding zero.
            if (!SecurePrefs.HasKey("coins"))
            {
                SecurePrefs.AddLong("coins", 0);
            }

            // Runs only while no player class is stored and picks one of five classes, reported as
            // user.segmentClass. Random.Range with int bounds excludes the upper bound, so rand is
            // 0 to 4 and each class has an equal chance.
            if (!SecurePrefs.HasKey(PlayerClassPrefsKey))
            {
                int rand = UnityEngine.Random.Range(0, 5);
                string playerClassKey;
                switch (rand)
                {
                    case 0:
                        playerClassKey = "class_a";
                        break;
                    case 1:
                        playerClassKey = "class_b";
                        break;
                    case 2:
                        playerClassKey = "class_c";
                        break;
                    case 3:
                        playerClassKey = "class_d";
                        break;
                    default:
                        playerClassKey = "class_e";
                        break;
                }
                SecurePrefs.SetString(PlayerClassPrefsKey, playerClassKey);

                // A current level above 1 when the class is first assigned means progress already
                // exists, so this session gets the returning-player prize sequence in
                // GetCurrentFreePrizeType.
                if (CurrentLevel > 1)
                {
                    isOldUser = 1; // previously installed
                }
            }

            // Session increment
            SecurePrefs.AddLong(SessionOrderPrefsKey, 1);

            // Cached subscription state from the previous session is used until
            // UpdateSubscriptionReward replaces it with live store data.
            subscriptionId = SecurePrefs.GetString(SubscriptionCurrentIdPrefsKey);
            isSubscribing = SecurePrefs.GetBool(SubscriptionIsSubscribingPrefsKey);

            // Registers remote variables with their starting values under group and key pairs; the
            // RemoteVars.Get calls in this class read these pairs, e.g. ads/interstitial_mode 1
            // selects timer interstitials in Start's handler.
            RemoteVars.Add("ads", "interstitial_mode", 1);
            RemoteVars.Add("ads", "rewarded_video", 100);

            RemoteVars.Add<int>("ads", "free_prize_mode", 0);
            // Durations are in seconds: 24 * 60 * 60 = 86400, one day.
            RemoteVars.Add<int>("ads", "free_prize_duration", 24 * 60 * 60);
            RemoteVars.Add<int>("ads", "free_prize_water_min_price", 0);
            RemoteVars.Add<int>("ads", "free_prize_glass_min_price", 2000);
            RemoteVars.Add<int>("ads", "free_prize_pencil_min_price", 1000);

            RemoteVars.Add("ads", "complete_stars", 1);
            RemoteVars.Add("ads", "double_up", 0);
            RemoteVars.Add("free_prize", "min_star", 3);
            RemoteVars.Add("free_prize", "prize_type", 0);
            RemoteVars.Add("hint", "mode", 0);
            RemoteVars.Add("hint", "price", 100);
            RemoteVars.Add("hint", "hand", 8);
            // Coin amounts per pack, read by OnReceiptValidated and the IAP payload handler; the
            // key is the product suffix, e.g. coins.2 gives 5000 coins.
            RemoteVars.Add("iap", "coins.1", 900);
            RemoteVars.Add("iap", "coins.2", 5000);
            RemoteVars.Add("iap", "coins.3", 11000);
            RemoteVars.Add("iap", "coins.4", 24000);
            // bundle.1 grants are looked up as bundle.1 plus .coins and bundle.1 plus .hints,
            // hence these two keys.
            RemoteVars.Add("iap", "bundle.1.coins", 3000);
            RemoteVars.Add("iap", "bundle.1.hints", 10);
            RemoteVars.Add("rate", "level", 33);
            RemoteVars.Add("rate", "iter", 20);
            RemoteVars.Add("ui", "challenge_enabled", 1);
            RemoteVars.Add("ui", "challenge_min_level", 31);
            RemoteVars.Add("shop", "button_watch_order", 1);
            RemoteVars.Add("skip", "mode", 0);

            // ShowInterstitialAd reads rewarded_delay as seconds of Time.time after a rewarded ad
            // during which interstitials are skipped, and min_session as the lowest SessionOrder
            // that may see one.
            RemoteVars.Add("interstitial", "min_level", 10);
            RemoteVars.Add("interstitial", "rewarded_delay", 60f);
            RemoteVars.Add("interstitial", "min_session", 0);
            // A postfix of _a or an empty postfix means the unsuffixed level and thumbnail assets
            // in LoadLevel and GetLevelPreview; any other value is tried first, with the
            // unsuffixed asset as the fallback.
            RemoteVars.Add("game", "level_postfix", "_a");
            RemoteVars.Add("game", "sim_max_duration", 5f);
            RemoteVars.Add("game", "sim_min_reset_duration", 3f);
            RemoteVars.Add("game", "dont_drop_hint", 100);
            RemoteVars.Add("game", "dont_drop_reward", 5);
            RemoteVars.Add("game", "dont_drop_reward_video", 15);
            RemoteVars.Add("game", "flip_revive", 100);
            RemoteVars.Add("game", "precise_revive", 100);

            RemoteVars.Add("tutorial_hint", "levels", "1,11,21,71,91");
            RemoteVars.Add("tutorial_free_prize", "prize_index", 2);

            // enabled is combined with the server-availability flag in IsSubscriptionEnabled;
            // daily_coins and daily_hints are the pending amounts UpdateSubscriptionReward stores
            // once per new redeem day, and coins_multiplier feeds CoinMultiplier.
            RemoteVars.Add<int>("happy_subscription", "enabled", 1);
            RemoteVars.Add("happy_subscription", "daily_coins", 150);
            RemoteVars.Add("happy_subscription", "daily_hints", 2);
            RemoteVars.Add("happy_subscription", "coins_multiplier", 1.3f);

            RemoteVars.Add("dracula", "start", 0);
            RemoteVars.Add("dracula", "finish", 0);
            RemoteVars.Add("frankenstein", "start", 0);
            RemoteVars.Add("frankenstein", "finish", 0);
            RemoteVars.Add("pumpkin", "start", 0);
            RemoteVars.Add("pumpkin", "finish", 0);
            RemoteVars.Add("gingerbread", "start", 0);
            RemoteVars.Add("gingerbread", "finish", 0);
            RemoteVars.Add("grinch", "start", 0);
            RemoteVars.Add("grinch", "finish", 0);
            RemoteVars.Add("rudolph", "start", 0);
            RemoteVars.Add("rudolph", "finish", 0);
            RemoteVars.Add("santa", "start", 0);
            RemoteVars.Add("santa", "finish", 0);
            RemoteVars.Add("snowman", "start", 0);
            RemoteVars.Add("snowman", "finish", 0);

            RemoteVars.Add<int>("promo", "min_session", 3);
            RemoteVars.Add<int>("promo", "min_level", 10);
            // The promo interval is in seconds: 3 * 60 = 180.
            RemoteVars.Add<int>("promo", "interval", 3 * 60); // 3 mins

            // Event and cosmetic setup runs after the defaults above are registered.
            Events.Init();
            Cosmetics.Init();

            UTNotifications.Manager.Instance.Initialize(false, 0, true);

            Localization.ChangeLanguage("ZH");
            SecurePrefs.SetString(LanguagePrefsKey, Localization.GetCurrentLanguageName());
        }

        /// <summary>
        /// UpdateSubscriptionReward does nothing until IAPManager is initialized, so a refresh is
        /// requested as soon as store initialization succeeds.
        /// </summary>
        public void OnInAppPurchaseInitialized(bool success)
        {
            if (success)
            {
                UpdateSubscription(false);
            }
        }

        /// <summary>
        /// A request is ignored while a fetch is running. Otherwise it fetches when forced, when
        /// more than 30 seconds have passed since the last successful fetch, or when the last
        /// attempt failed; in every other case it only re-reads the store's subscription info
        /// against the cached answer. Two calls 10 seconds apart after a success: the second skips
        /// the network.
        /// </summary>
        public void UpdateSubscription(bool force)
        {
            if (updateSubscriptionCoroutine != null)
            {
                return;
            }

            if (force || DateTime.UtcNow.Ticks - updateSubscriptionLastUpdated > TimeSpan.TicksPerSecond * 30 || subscriptionInfoState == SubscriptionInfoState.Error)
            {
                updateSubscriptionCoroutine = StartCoroutine(UpdateSubscriptionCoroutine());
            }
            else
            {
                UpdateSubscriptionReward();
            }
        }

        /// <summary>
        /// Sets the state to Update, downloads the subscription answer and waits up to about 10
        /// seconds of unscaled time, so a zero time scale does not stretch the timeout.
        /// </summary>
        private IEnumerator UpdateSubscriptionCoroutine()
        {
            subscriptionInfoState = SubscriptionInfoState.Update;
            WWW www = new WWW(IAPSubscriptionServerURL);
            float time = 0f;
            bool timeout = false;
            while (!www.isDone)
            {
                if (time > 10f)
                {
                    timeout = true;
                    break;
                }
                time += Time.unscaledDeltaTime;
                yield return null;
            }
            // Cleared before either outcome, so later UpdateSubscription calls can start a new
            // fetch after a failure as well as after a success.
            updateSubscriptionCoroutine = null;
            // A transport error or a timeout leaves the cached data untouched and sets Error,
            // which Update retries once per minute.
            if (www.error != null || timeout)
            {
                subscriptionInfoState = SubscriptionInfoState.Error;
                yield break;
            }

            // The response body is parsed as JSON with fields d and r; JsonUtility leaves any
            // missing field at 0.
            subscriptionInfoData = JsonUtility.FromJson<SubscriptionInfoData>(www.text);
            subscriptionInfoState = SubscriptionInfoState.Ready;

            // This timestamp starts the r-second validity window used by
            // SubscriptionNextRedeemDuration and the 30-second window in UpdateSubscription.
            updateSubscriptionLastUpdated = DateTime.UtcNow.Ticks;
            // Marks that the server answered at least once; IsSubscriptionEnabled needs this flag.
            SecurePrefs.SetBool(SubscriptionAvailablePrefsKey, true);

            UpdateSubscriptionReward();
        }

        /// <summary>
        /// Requires both an initialized store and a Ready server answer. It resets the subscription
        /// id and flag, looks for an active plan, records its details and any new daily reward,
        /// persists the result and switches ads on or off accordingly.
        /// </summary>
        private void UpdateSubscriptionReward()
        {
            if (IAPManager.Instance.IsInitialized && subscriptionInfoState == SubscriptionInfoState.Ready)
            {
                IAPManager.Instance.RefreshSubscriptionInfo();
                subscriptionId = string.Empty;
                Debug.Log("UpdateSubscriptionReward()");
                isSubscribing = false;
                SubscriptionInfo validInfo = null;

                // Weekly 
                SubscriptionInfo weeklyInfo = IAPManager.Instance.GetSubscriptionInfo(IapId(IAPSubscriptionWeekly));
                // Plans are checked weekly, monthly, yearly, and each active one overwrites
                // validInfo, so with several active plans the yearly one wins, then the monthly
                // one.
                if (weeklyInfo != null && weeklyInfo.isSubscribed() == Result.True)
                {
                    isSubscribing = true;
                    validInfo = weeklyInfo;
                }

                SubscriptionInfo monthlyInfo = IAPManager.Instance.GetSubscriptionInfo(IapId(IAPSubscriptionMonthly));
                if (monthlyInfo != null && monthlyInfo.isSubscribed() == Result.True)
                {
                    isSubscribing = true;
                    validInfo = monthlyInfo;
                }

                SubscriptionInfo yearelyInfo = IAPManager.Instance.GetSubscriptionInfo(IapId(IAPSubscriptionYearly));
                if (yearelyInfo != null && yearelyInfo.isSubscribed() == Result.True)
                {
                    isSubscribing = true;
                    validInfo = yearelyInfo;
                }

                if (isSubscribing)
                {
                    // Details come from the plan chosen above; the expiry date is also what
                    // OnApplicationPause compares reminders against.
                    subscriptionId = validInfo.getProductId();
                    subscriptionExpiredDate = validInfo.getExpireDate();
                    subscriptionRemainingTime = validInfo.getRemainingTime();

                    // Set here and never cleared in this class, so IsSubscriptionEnabled stays
                    // true for anyone who has ever subscribed.
                    SecurePrefs.SetBool(SubscriptionSubscribedPrefsKey, true);

                    // Records only the first version in which a subscription was seen.
                    if (!SecurePrefs.HasKey(SubscriptionVersionSubscribedPrefsKey))
                    {
                        SecurePrefs.SetString(SubscriptionVersionSubscribedPrefsKey, Application.version);
                    }

                    // A free trial or introductory price period sets the trial flag read by
                    // HasSubscribedTrial; this class never resets it.
                    if (validInfo.isFreeTrial() == Result.True || validInfo.isIntroductoryPricePeriod() == Result.True)
                    {
                        SecurePrefs.SetBool(SubscriptionTrialPrefsKey, true);
                    }

                    // A new reward is stored only when the server's day value d is greater than
                    // the last day stored. Amounts are set, not added, so unclaimed rewards from
                    // earlier days do not stack: with d moving from 5 to 6 while 150 coins are
                    // pending, the pending amount becomes 150 again.
                    if (SecurePrefs.GetLong(SubscriptionRedeemDayPrefsKey) < subscriptionInfoData.d)
                    {
                        SecurePrefs.SetInt(SubscriptionRewardCoinsPrefsKey, RemoteVars.Get<int>("happy_subscription", "daily_coins"));
                        SecurePrefs.SetInt(SubscriptionRewardHintsPrefsKey, RemoteVars.Get<int>("happy_subscription", "daily_hints"));
                        SecurePrefs.SetLong(SubscriptionRedeemDayPrefsKey, subscriptionInfoData.d);
                    }

                    // A plan the store still reports as subscribed but whose expiry date has
                    // passed no longer counts as subscribing.
                    if (DateTime.UtcNow >= subscriptionExpiredDate)
                    {
                        isSubscribing = false;
                    }
                }

                if (subscriptionId != null)
                {
                    SecurePrefs.SetString(SubscriptionCurrentIdPrefsKey, subscriptionId);
                }

                // Subscribers get the banner hidden and the remove-ads effect; otherwise ads are
                // refreshed.
                if (isSubscribing)
                {
                    Singleton<AlbezaController>.Instance.HideBannerAd();
                    Singleton<AlbezaController>.Instance.ApplyRemoveAdsEffect();
                }
                else
                {
                    Singleton<AlbezaController>.Instance.RefreshAllAds();
                }

                // Persisted so the next session starts with this value before the store is ready.
                SecurePrefs.SetBool(SubscriptionIsSubscribingPrefsKey, isSubscribing);

                Albeza.UI.ButtonRemoveAds.UpdateUI();
            }
            else
            {
                Debug.Log("IAP Manager is not initialized yet, skipping UpdateSubscription()...");
            }
        }

        /// <summary>
        /// Pending daily coins stored by UpdateSubscriptionReward, read without clearing them.
        /// </summary>
        public int GetUnredeemedSubscriptionRewardCoins()
        {
            Debug.LogError(" Coins==  " + SecurePrefs.GetInt(SubscriptionRewardCoinsPrefsKey));
            return SecurePrefs.GetInt(SubscriptionRewardCoinsPrefsKey);
        }

        /// <summary>
        /// Adds the pending coins with reason subscription, then deletes the pending key so the
        /// same amount cannot be redeemed twice, and returns the amount added for display.
        /// </summary>
        public int RedeemSubscriptionRewardCoins()
        {
            int coins = GetUnredeemedSubscriptionRewardCoins();
            AddCoins(coins, "subscription");
            SecurePrefs.DeleteKey(SubscriptionRewardCoinsPrefsKey);
            return coins;
        }

        /// <summary>
        /// Pending daily hints stored by UpdateSubscriptionReward, read without clearing them.
        /// </summary>
        public int GetUnredeemedSubscriptionRewardHints()
        {
            Debug.LogError("   " + SecurePrefs.GetInt(SubscriptionRewardHintsPrefsKey));
            return SecurePrefs.GetInt(SubscriptionRewardHintsPrefsKey);
        }

        /// <summary>
        /// Same order as RedeemSubscriptionRewardCoins: add, delete the pending key, return the
        /// amount.
        /// </summary>
        public int RedeemSubscriptionRewardHints()
        {
            int hints = GetUnredeemedSubscriptionRewardHints();
            AddHints(hints, "subscription");
            SecurePrefs.DeleteKey(SubscriptionRewardHintsPrefsKey);
            return hints;
        }

        /// <summary>
        /// Grants the contents of a validated purchase. The application prefix is stripped first,
        /// so comparisons use the short ids declared above. Progress is saved at the end for every
        /// id, including subscriptions and unmatched ones.
        /// </summary>
        void OnReceiptValidated(string id)
        {
            id = id.Replace(Application.identifier + ".", string.Empty);

            // Coin packs are consumable and have no bought flag: each receipt adds the remote
            // amount, e.g. coins.3 gives 11000 coins. The fly-to-panel effect starts at the
            // current pointer position and only runs when a coin panel exists.
            if (id.StartsWith("coins."))
            {
                int coins = RemoteVars.Get<int>("iap", id);
                AddCoins(coins, "iap");

                PanelCoins panelCoins = PanelCoins.Instance;
                if (panelCoins != null)
                {
                    Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, Input.mousePosition, panelCoins);
                }
            }
            else if (id == "bundle.1")
            {
                // The bought flag is checked before the coins and hints are added and set only
                // afterwards, so a repeated receipt for this non-consumable grants nothing new;
                // ads are removed either way.
                if (!SecurePrefs.GetBool(IAPBundle1Bought))
                {
                    int coins = RemoteVars.Get<int>("iap", id + ".coins");
                    int hints = RemoteVars.Get<int>("iap", id + ".hints");
                    AddCoins(coins, "iap");
                    AddHints(hints, "iap");
                    Singleton<AlbezaController>.Instance.SaveProgress();

                    PanelCoins panelCoins = PanelCoins.Instance;
                    if (panelCoins != null)
                    {
                        Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, Input.mousePosition, panelCoins);
                    }

                    PanelHints panelHints = PanelHints.Instance;
                    if (panelHints != null)
                    {
                        Singleton<CurrencyEffectController>.Instance.SpawnHints(hints, Input.mousePosition, panelHints);
                    }

                    SecurePrefs.SetBool(IAPBundle1Bought, true);
                }
                Singleton<AlbezaController>.Instance.ApplyRemoveAds();
            }
            else if (id.StartsWith("subscription."))
            {
                // Any subscription product triggers a forced fetch so its benefits apply right
                // away.
                UpdateSubscription(true);
            }
            else if (id == IAPBundleStarter)
            {
                // Fixed grant of 1000 coins, 5 hints and the glass-bird01 glass, which is also
                // equipped. Unlike bundle.1, super and snow, this branch does not call
                // ApplyRemoveAds.
                if (!SecurePrefs.GetBool(IAPBundleStarterBought))
                {
                    int coins = 1000;
                    int hints = 5;
                    AddCoins(coins, "iap");
                    AddHints(hints, "iap");
                    Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-bird01");
                    Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-bird01");
                    Singleton<AlbezaController>.Instance.SaveProgress();

                    PanelCoins panelCoins = PanelCoins.Instance;
                    if (panelCoins != null)
                    {
                        Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, Input.mousePosition, panelCoins);
                    }

                    PanelHints panelHints = PanelHints.Instance;
                    if (panelHints != null)
                    {
                        Singleton<CurrencyEffectController>.Instance.SpawnHints(hints, Input.mousePosition, panelHints);
                    }

                    SecurePrefs.SetBool(IAPBundleStarterBought, true);
                    // The main scene may not be loaded; when it is, its objects and promo
                    // visibility are refreshed to reflect the purchase.
                    if (SceneSingleton<MainController>.Instance != null)
                    {
                        SceneSingleton<MainController>.Instance.UpdateObjects();
                        SceneSingleton<MainController>.Instance.UpdatePromoVisibility();
                    }
                }
            }
            else if (id == IAPBundleSuper)
            {
                if (!SecurePrefs.GetBool(IAPBundleSuperBought))
                {
                    // 12500 coins, 15 hints and two glasses, with glass-person06 equipped.
                    int coins = 12500;
                    int hints = 15;
                    AddCoins(coins, "iap");
                    AddHints(hints, "iap");
                    Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-giraffe01");
                    Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-person06");
                    Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-person06");
                    Singleton<AlbezaController>.Instance.SaveProgress();

                    PanelCoins panelCoins = PanelCoins.Instance;
                    if (panelCoins != null)
                    {
                        Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, Input.mousePosition, panelCoins);
                    }

                    PanelHints panelHints = PanelHints.Instance;
                    if (panelHints != null)
                    {
                        Singleton<CurrencyEffectController>.Instance.SpawnHints(hints, Input.mousePosition, panelHints);
                    }

                    SecurePrefs.SetBool(IAPBundleSuperBought, true);
                    if (SceneSingleton<MainController>.Instance != null)
                    {
                        SceneSingleton<MainController>.Instance.UpdateObjects();
                        SceneSingleton<MainController>.Instance.UpdatePromoVisibility();
                    }
                }
                Singleton<AlbezaController>.Instance.ApplyRemoveAds();
            }
            else if (id.Contains(IAPBundleDracula))
            {
                ProcessCosmeticBundle("dracula");
            }
            else if (id.Contains(IAPBundleFrankenstein))
            {
                ProcessCosmeticBundle("frankenstein");
            }
            else if (id.Contains(IAPBundlePumpkin))
            {
                ProcessCosmeticBundle("pumpkin");
            }
            else if (id.Contains(IAPBundleGingerbread))
            {
                ProcessCosmeticBundle("gingerbread");
            }
            else if (id.Contains(IAPBundleGrinch))
            {
                ProcessCosmeticBundle("grinch");
            }
            else if (id.Contains(IAPBundleRudolph))
            {
                ProcessCosmeticBundle("rudolph");
            }
            else if (id.Contains(IAPBundleSanta))
            {
                ProcessCosmeticBundle("santa");
            }
            else if (id.Contains(IAPBundleSnowman))
            {
                ProcessCosmeticBundle("snowman");
            }
            else if (id == IAPBundleSnow)
            {
                // 1000 coins and the glass-bear01 glass, guarded by its own bought flag; no hints
                // are granted.
                if (!SecurePrefs.GetBool(IAPBundleSnowBought))
                {
                    int coins = 1000;
                    AddCoins(coins, "iap");
                    Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-bear01");
                    Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-bear01");
                    PanelCoins panelCoins = PanelCoins.Instance;
                    if (panelCoins != null)
                    {
                        Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, Input.mousePosition, panelCoins);
                    }

                    SecurePrefs.SetBool(IAPBundleSnowBought, true);
                    if (SceneSingleton<MainController>.Instance != null)
                    {
                        SceneSingleton<MainController>.Instance.UpdateObjects();
                        SceneSingleton<MainController>.Instance.UpdatePromoVisibility();
                    }
                }
                Singleton<AlbezaController>.Instance.ApplyRemoveAds();
            }
            else if (id.Contains(IAPBundleValentine))
            {
                // Valentine unlocks and equips the water, the pencil and glass-valentine-0, and
                // unlocks glass-valentine-1 without equipping it. There is no bought flag, so each
                // receipt repeats the unlocks.
                Cosmetics.UnlockItem(Cosmetics.Type.Water, "water-valentine");
                Cosmetics.UseItem(Cosmetics.Type.Water, "water-valentine");
                Cosmetics.UnlockItem(Cosmetics.Type.Pencil, "pencil-valentine");
                Cosmetics.UseItem(Cosmetics.Type.Pencil, "pencil-valentine");
                Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-valentine-0");
                Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-valentine-1");
                Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-valentine-0");
                if (SceneSingleton<MainController>.Instance != null)
                {
                    SceneSingleton<MainController>.Instance.UpdateObjects();
                    SceneSingleton<MainController>.Instance.UpdatePromoVisibility();
                }
            }

            // Shared final save after whichever branch ran.
            Singleton<AlbezaController>.Instance.SaveProgress();
        }

        /// <summary>
        /// Unlocks and equips the three matching cosmetics, named as type-shortId: dracula gives
        /// water-dracula, glass-dracula and pencil-dracula. Item ids must follow that naming for a
        /// bundle to work.
        /// </summary>
        void ProcessCosmeticBundle(string shortId)
        {
            Cosmetics.UnlockItem(Cosmetics.Type.Water, "water-" + shortId);
            Cosmetics.UseItem(Cosmetics.Type.Water, "water-" + shortId);

            Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-" + shortId);
            Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-" + shortId);

            Cosmetics.UnlockItem(Cosmetics.Type.Pencil, "pencil-" + shortId);
            Cosmetics.UseItem(Cosmetics.Type.Pencil, "pencil-" + shortId);

            if (SceneSingleton<MainController>.Instance != null)
            {
                SceneSingleton<MainController>.Instance.UpdateObjects();
                SceneSingleton<MainController>.Instance.UpdatePromoVisibility();
            }
        }

        /// <summary>
        /// Feedback for a pressed button: a short inward punch of 15% of the current scale over 0.2
        /// seconds, skipped while the transform is already tweening so punches do not stack. The
        /// click sound plays every time.
        /// </summary>
        public void OnButtonExClicked(Transform transform)
        {
            if (!DOTween.IsTweening(transform, true))
            {
                transform.DOPunchScale(transform.localScale * -0.15f, 0.2f, 1, 1f);
            }

            Singleton<AudioManager>.Instance.Play(soundClick);
        }

        /// <summary>
        /// Stores the level the main flow should start; GetLevelCurrent and CurrentLevel read the
        /// same key.
        /// </summary>
        public void ChooseLevel(long level)
        {
            ChooseLevel("main", level);
        }

        public void ChooseLevel(string levelClass, long level)
        {
            SecurePrefs.SetLong(GetLevelPrefsKey(levelClass), level);
        }

        /// <summary>
        /// A level is unlocked when its chapter's star requirement is met and either it is the
        /// chapter's first level or the highest level in the chapter with stars is at most one
        /// below it.
        /// </summary>
        public bool IsLevelUnlocked(long level)
        {
            int chapter = GetLevelChapter(level);
            if (!IsChapterUnlocked(chapter))
            {
                return false;
            }

            // level % 10 == 1 selects levels 1, 11, 21 and so on, the first of each chapter, which
            // need no stars inside the chapter.
            if (level % LevelsPerChapter == 1)
            {
                return true;
            }

            // Worked example for level 23: chapter 3 spans 21 to 30. lastStarLevel starts at 21,
            // or 20 if level 21 has no stars. If levels 21 and 22 have stars, the loop raises it
            // to 22, so level 23 returns true and level 24 returns false.
            int firstLevel = (chapter - 1) * LevelsPerChapter + 1;
            int lastLevel = chapter * LevelsPerChapter;
            int lastStarLevel = firstLevel;
            if (GetLevelStars(lastStarLevel) == 0)
            {
                lastStarLevel--;
            }

            for (int i = firstLevel; i <= lastLevel; i++)
            {
                if (GetLevelStars(i) > 0)
                {
                    lastStarLevel = Mathf.Max(i, lastStarLevel);
                }
            }

            return level <= lastStarLevel + 1;
        }

        /// <summary>
        /// Chapter 1 needs 0 stars, so it is always unlocked; chapter 4 needs 72.
        /// </summary>
        public bool IsChapterUnlocked(int chapter)
        {
            return CurrentStars >= GetStarsNeededInChapter(chapter);
        }

        /// <summary>
        /// Checks for a preview saved by SaveLevelPreview, e.g. thumbs_5.png for level 5.
        /// </summary>
        public bool HasCustomLevelPreview(long level, string filePrefix = DefaultThumbnailPrefix)
        {
            return File.Exists(Path.Combine(Singleton<AlbezaController>.Instance.PersistentDataPath, filePrefix + level + ".png"));
        }

        /// <summary>
        /// A stored 0 is treated as no level chosen yet and replaced by 1, using the new value
        /// AddLong returns; any other stored value is returned unchanged.
        /// </summary>
        public long GetLevelCurrent(string levelClass)
        {
            long result = SecurePrefs.GetLong(GetLevelPrefsKey(levelClass));
            if (result == 0)
            {
                result = SecurePrefs.AddLong(GetLevelPrefsKey(levelClass), 1);
            }
            return result;
        }

        /// <summary>
        /// Reads Levels/&lt;class&gt;/count as a text asset. int.Parse throws on text that is not a
        /// plain integer, and a missing asset fails when .text is read.
        /// </summary>
        public int GetLevelCount(string levelClass)
        {
            return int.Parse(Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "count")).text);
        }

        /// <summary>
        /// With postfix _b and level 7 it tries level_7_b first, then level_7; _a or an empty
        /// postfix goes straight to level_7. Returns null if neither asset exists.
        /// </summary>
        public TextAsset LoadLevel(string levelClass, long level)
        {
            string postfix = RemoteVars.Get<string>("game", "level_postfix");
            if (string.IsNullOrEmpty(postfix) || postfix == "_a")
            {
                postfix = string.Empty;
            }
            TextAsset result = Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "level_" + level + postfix));
            if (result == null)
            {
                result = Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "level_" + level));
            }
            return result;
        }

        /// <summary>
        /// Maps a level class name to its flow object; unknown names return null, so callers must
        /// handle that case.
        /// </summary>
        public BaseFlow LoadFlow(string levelClass)
        {
            switch (levelClass)
            {
                case "main":
                    return new MainFlow();
                case "dont_drop":
                    return new DontDropFlow();
                case "precise":
                    return new PreciseFlow();
                case "turn_on":
                    return new TurnOnFlow();
                case "flip":
                    return new FlipFlow();
                case "winter2018":
                    return new WinterFlow();
                case "valentine2019":
                    return new ValentineFlow();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Loads the view prefab stored under Views/ with the class name; returns null if none
        /// exists.
        /// </summary>
        public Water.Flows.Views.BaseFlowView LoadView(string levelClass)
        {
            return Resources.Load<Water.Flows.Views.BaseFlowView>(Path.Combine(ResourcesViewsPath, levelClass));
        }

        /// <summary>
        /// A preview saved on disk takes priority over bundled thumbnails. The 4x4 texture is only
        /// a starting size, because LoadImage resizes it to the PNG's dimensions. Otherwise the
        /// bundled thumbnail is tried with the level postfix, then without it, and null is returned
        /// if neither exists.
        /// </summary>
        public Texture2D GetLevelPreview(long level, string filePrefix = DefaultThumbnailPrefix)
        {
            string filePath = Path.Combine(Singleton<AlbezaController>.Instance.PersistentDataPath, filePrefix + level + ".png");
            if (File.Exists(filePath))
            {
                byte[] data = File.ReadAllBytes(filePath);
                Texture2D result = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                result.LoadImage(data);
                return result;
            }

            string postfix = RemoteVars.Get<string>("game", "level_postfix");
            if (string.IsNullOrEmpty(postfix) || postfix == "_a")
            {
                postfix = string.Empty;
            }

            Texture2D main = Resources.Load<Texture2D>(ThumbnailPath + "level_" + level + postfix);
            if (main == null)
            {
                main = Resources.Load<Texture2D>(ThumbnailPath + "level_" + level);
            }
            return main;
        }

        /// <summary>
        /// Overwrites any earlier preview for the level, at the path HasCustomLevelPreview and
        /// GetLevelPreview check.
        /// </summary>
        public void SaveLevelPreview(long level, Texture2D texture, string filePrefix = DefaultThumbnailPrefix)
        {
            File.WriteAllBytes(Path.Combine(Singleton<AlbezaController>.Instance.PersistentDataPath, filePrefix + level + ".png"), texture.EncodeToPNG());
        }

        public int GetLevelStars(long level)
        {
            return GetLevelStars("main", level);
        }

        /// <summary>
        /// Best star count recorded for the level, stored under keys such as legacy_level_5 for
        /// main level 5 (see GetLevelPrefsKey).
        /// </summary>
        public int GetLevelStars(string levelClass, long level)
        {
            return SecurePrefs.GetInt(GetLevelPrefsKey(levelClass, level.ToString()));
        }

        /// <summary>
        /// Levels 1 to 10 map to chapter 1 and 11 to 20 to chapter 2; level 20 gives 20 / 10 = 2.0,
        /// which stays 2.
        /// </summary>
        public int GetLevelChapter(long level)
        {
            return Mathf.CeilToInt(level / (float)LevelsPerChapter);
        }

        public void CompleteLevel(long level, int stars, float totalActivePlaytime)
        {
            CompleteLevel("main", level, stars, totalActivePlaytime);
        }

        /// <summary>
        /// Records a level result: only a better star count is stored, the main star total grows by
        /// the improvement, and tracker events and challenge completion are handled per class.
        /// Example: best 1, new 3 adds 2 to the total; new 1 after a best of 3 changes nothing.
        /// </summary>
        public void CompleteLevel(string levelClass, long level, int stars = 0, float totalActivePlaytime = 0f)
        {
            YAdsController.ShowFullVideo(2,"胜利失败界面全屏视频");
            YAdsController.ShowInsert(1,"胜利失败界面插屏");
            int before = GetLevelStars(levelClass, level);
            if (stars > before)
            {
                if (levelClass == "main")
                {
                    SecurePrefs.AddLong("star", Mathf.Max(0, stars - before));
                }
                SecurePrefs.SetInt(GetLevelPrefsKey(levelClass, level.ToString()), stars);
            }

            // Unlock events fire whenever no stars were recorded before this call, and the payload
            // names the next level, level + 1. unlockLevel.<level> also feeds the achieved-level
            // handler in Start.
            if (levelClass == "main")
            {
                if (before == 0)
                {
                    Singleton<Tracker>.Instance.Log("unlockLevel." + level, Tracker.PayloadBasic());
                    Singleton<Tracker>.Instance.Log("player.unlockLevel", PayloadUnlockLevel(level + 1), Tracker.PayloadBasic());
                }
                if (stars > 0)
                {
                    Singleton<Tracker>.Instance.Log("player.successLevel", Tracker.PayloadBasic(), PayloadLevel(stars, totalActivePlaytime));
                }
            }
            else
            {
                // A challenge counts as completed once its last level, equal to the class's level
                // count, is finished; the flag does not depend on stars.
                if (level >= GetLevelCount(levelClass))
                {
                    SetChallengeCompleted(levelClass, true);
                }
            }
        }

        /// <summary>
        /// Stored under level_&lt;class&gt;_completed, the key IsChallengeCompleted reads.
        /// </summary>
        public void SetChallengeCompleted(string levelClass, bool completed)
        {
            SecurePrefs.SetBool(GetLevelPrefsKey(levelClass, "completed"), completed);
        }

        public bool IsChallengeCompleted(string levelClass)
        {
            return SecurePrefs.GetBool(GetLevelPrefsKey(levelClass, "completed"));
        }

        /// <summary>
        /// Reads the game class and level from the scene's GameController, so a GameController must
        /// be present in the loaded scenes.
        /// </summary>
        public void LogPlayChallengeEvent()
        {
            Singleton<Tracker>.Instance.Log("player.playChallenges." + SceneSingleton<GameController>.Instance.CurrentGameClass,
                Tracker.PayloadBasic(),
                PayloadChallengeLevel(SceneSingleton<GameController>.Instance.CurrentLevel));
        }

        /// <summary>
        /// Builds prefs keys: main uses legacy_level, other classes use level_&lt;class&gt;, and a
        /// non-empty subKey adds _&lt;subKey&gt;. Examples: main current level gives legacy_level,
        /// flip level 3 stars gives level_flip_3, main level 5 playtime gives
        /// legacy_level_5_playtime, and the flip challenge flag gives level_flip_completed.
        /// Changing the format orphans saved progress.
        /// </summary>
        private string GetLevelPrefsKey(string levelClass, string subKey = null)
        {
            StringBuilder key = new StringBuilder();
            if (levelClass == "main")
            {
                key.Append("legacy_level");
            }
            else
            {
                key.Append("level_" + levelClass);
            }

            if (!string.IsNullOrEmpty(subKey))
            {
                key.Append("_");
                key.Append(subKey);
            }
            return key.ToString();
        }

        /// <summary>
        /// Cumulative stars required: (chapter - 1) * 24, so chapter 2 needs 24 and chapter 5 needs
        /// 96.
        /// </summary>
        public int GetStarsNeededInChapter(int chapter)
        {
            return (chapter - 1) * StarsNeededEachChapter;
        }

        /// <summary>
        /// Changes the balance by coins (negative to spend) and returns the new balance. A negative
        /// amount adds its size to the spend counter, and the reason selects which source counter
        /// also receives the amount. A tracker event is logged only for non-zero amounts and only
        /// if the tracker exists.
        /// </summary>
        public long AddCoins(long coins, string reason)
        {
            if (coins < 0)
            {
                SecurePrefs.AddLong(TkCoinSpend, coins * -1);
            }
            if (reason == "iap")
                SecurePrefs.AddLong(TkCoinFromIAP, coins);
            else if (reason == "spin")
                SecurePrefs.AddLong(TkCoinFromSpin, coins);
            else if (reason == "watch_video")
                SecurePrefs.AddLong(TkCoinFromVideoStore, coins);

            if (Tracker.IsInstantiated)
            {
                if (coins > 0)
                {
                    Singleton<Tracker>.Instance.Log("player.getCoin", Tracker.PayloadBasic(), PayloadGetCoin(coins, reason));
                }
                else if (coins < 0)
                {
                    Singleton<Tracker>.Instance.Log("player.spendCoin", Tracker.PayloadBasic(), PayloadSpendCoin(-coins, reason));
                }
            }
            return SecurePrefs.AddLong("coins", coins);
        }

        /// <summary>
        /// playtimeToSuccess is converted from seconds to minutes, e.g. 90 seconds gives 1.5.
        /// </summary>
        public static Dictionary<string, object> PayloadLevel(int totalStar, double playtimeToSuccess)
        {
            return new Dictionary<string, object>()
            {
                { "totalStar", totalStar },
                { "playtimeToSuccess", Tracker.Decimal(playtimeToSuccess / 60) }
            };
        }

        /// <summary>
        /// The order value comes from Tracker.AddOrder with a step of 1 on every call, so building
        /// this payload counts the event; build it only when logging. PayloadFail, PayloadHint and
        /// PayloadCosmetic work the same way.
        /// </summary>
        public static Dictionary<string, object> PayloadRetryLevel()
        {
            return new Dictionary<string, object>()
            {
                { "retryOrder", Tracker.AddOrder("retryOrder", 1) }
            };
        }

        public static Dictionary<string, object> PayloadFail(long levelFail)
        {
            return new Dictionary<string, object>()
            {
                { "levelFail", levelFail },
                { "failOrder", Tracker.AddOrder("failOrder", 1) }
            };
        }

        public static Dictionary<string, object> PayloadHint(int hintAmountSpendCoin)
        {
            return new Dictionary<string, object>()
            {
                { "hintAmountSpendCoin", hintAmountSpendCoin },
                { "hintOrder", Tracker.AddOrder("hintOrder", 1) }
            };
        }

        public static Dictionary<string, object> PayloadChallengeLevel(long levelChallenge)
        {
            return new Dictionary<string, object>()
            {
                { "levelChallenge", levelChallenge }
            };
        }

        public static Dictionary<string, object> PayloadCosmetic(string name, string type, int price)
        {
            return new Dictionary<string, object>()
            {
                { "cosmeticName", name },
                { "cosmeticType", type },
                { "cosmeticSpendCoin", price },
                { "cosmeticOrder", Tracker.AddOrder("cosmeticOrder", 1) }
            };
        }

        public static Dictionary<string, object> PayloadUnlockLevel(long levelUnlock)
        {
            return new Dictionary<string, object>()
            {
                { "levelUnlock", levelUnlock }
            };
        }

        /// <summary>
        /// Source and amount for a coin gain; AddCoins passes its reason as the source.
        /// </summary>
        public static Dictionary<string, object> PayloadGetCoin(long coin, string source)
        {
            return new Dictionary<string, object>()
            {
                { "getCoinSource", source },
                { "coinGet", coin }
            };
        }

        /// <summary>
        /// Accepts either sign and always reports a positive amount, e.g. -50 and 50 both give
        /// coinSpend 50.
        /// </summary>
        public static Dictionary<string, object> PayloadSpendCoin(long coin, string source)
        {
            if (coin < 0)
            {
                coin = coin * -1;
            }

            return new Dictionary<string, object>()
            {
                { "spendCoinSource", source },
                { "coinSpend", coin }
            };
        }

        /// <summary>
        /// Above 60 seconds the result is HH:MM:SS with each part zero-padded, and whole days are
        /// not shown because hours come from seconds % 86400: 3725 gives 01:02:05 and 90000 gives
        /// 01:00:00. Up to and including 60 it prints plain seconds, e.g. 60 gives 60s.
        /// </summary>
        public static string SecondsToTimer(long seconds)
        {
            StringBuilder timerText = new StringBuilder();
            if (seconds > 60)
            {
                long hour = (seconds % 86400) / 3600; // 1 hour = 3600 seconds
                long minute = (seconds % 3600) / 60; // 1 minute = 60 seconds
                long second = seconds % 60;
                if (hour < 10)
                {
                    timerText.Append("0");
                }
                timerText.Append(hour);
                timerText.Append(":");
                if (minute < 10)
                {
                    timerText.Append("0");
                }
                timerText.Append(minute);
                timerText.Append(":");
                if (second < 10)
                {
                    timerText.Append("0");
                }
                timerText.Append(second);
            }
            else
            {
                timerText.Append(seconds);
                timerText.Append("s");
            }
            return timerText.ToString();
        }

        /// <summary>
        /// Same pattern as AddCoins but for hints, without tracker events or a video counter;
        /// returns the new hint total.
        /// </summary>
        public long AddHints(long hints, string reason)
        {
            if (hints < 0)
            {
                SecurePrefs.AddLong(TkHintUsage, hints * -1);
            }
            if (reason == "iap")
                SecurePrefs.AddLong(TkHintFromIAP, hints);
            else if (reason == "spin")
                SecurePrefs.AddLong(TkHintFromSpin, hints);
            return SecurePrefs.AddLong("hints", hints);
        }

        /// <summary>
        /// Accumulates playtime for one level under a _playtime key and returns the new total.
        /// </summary>
        public float IncrementLevelPlaytime(string levelClass, long level, float time)
        {
            return SecurePrefs.AddFloat(GetLevelPrefsKey(levelClass, level + "_playtime"), time);
        }

        /// <summary>
        /// Resets to 0 the same key IncrementLevelPlaytime adds to.
        /// </summary>
        public void ResetLevelPlaytime(string levelClass, long level)
        {
            SecurePrefs.SetFloat(GetLevelPrefsKey(levelClass, level + "_playtime"), 0);
        }

        /// <summary>
        /// Input is disabled during the fade and re-enabled in the fade callback just before the
        /// shop scene loads additively. The store-open counter is incremented at once, not after
        /// loading.
        /// </summary>
        public void OpenShop()
        {
            Singleton<AlbezaController>.Instance.DisableInput();

            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();
                // Once all bundles are bought, a shop that would open on tab 0 opens on tab 1
                // instead.
                if (ShopController.currentTabIndex == 0 && HasBoughtAllBundles)
                {
                    ShopController.currentTabIndex = 1;
                }
                SceneManager.LoadScene("Shop", LoadSceneMode.Additive);
            });
            SecurePrefs.AddLong(TkOpenStore, 1);
        }

        /// <summary>
        /// Same fade-then-load pattern as OpenShop, without a counter.
        /// </summary>
        public void OpenCosmetic()
        {
            Singleton<AlbezaController>.Instance.DisableInput();

            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();
                SceneManager.LoadScene("Cosmetic", LoadSceneMode.Additive);
            });
        }

        /// <summary>
        /// The static fields are set before the scene load is requested, so they are in place when
        /// the additive CosmeticPromo scene starts.
        /// </summary>
        public void OpenCosmeticPromo(CosmeticItem item, string id, string iapId)
        {
            CosmeticPromoController.cosmeticItem = item;
            CosmeticPromoController.id = id;
            CosmeticPromoController.iapId = iapId;

            SceneManager.LoadScene("CosmeticPromo", LoadSceneMode.Additive);
        }

        /// <summary>
        /// Runs as a coroutine because the callback can only be handed over once the scene's
        /// controller exists.
        /// </summary>
        public void ShowNotEnoughCoins(Action callback)
        {
            StartCoroutine(ShowNotEnoughCoinsCoroutine(callback));
        }

        /// <summary>
        /// LoadScene only finishes on a later frame, so the coroutine waits until the scene reports
        /// loaded before passing the callback to its controller.
        /// </summary>
        private IEnumerator ShowNotEnoughCoinsCoroutine(Action callback)
        {
            SceneManager.LoadScene("NotEnoughCoins", LoadSceneMode.Additive);
            while (!SceneManager.GetSceneByName("NotEnoughCoins").isLoaded)
            {
                yield return null;
            }

            SceneSingleton<NotEnoughCoinsController>.Instance.SetCallback(callback);
        }

        /// <summary>
        /// An open Gacha scene is unloaded before a new one is requested, so each call starts a
        /// fresh instance.
        /// </summary>
        public void NewGacha()
        {
            if (SceneManager.GetSceneByName("Gacha").isLoaded)
            {
                SceneManager.UnloadSceneAsync("Gacha");
            }
            SceneManager.LoadScene("Gacha", LoadSceneMode.Additive);
        }

        /// <summary>
        /// Same as NewGacha, for the GachaBall scene.
        /// </summary>
        public void NewGachaBall()
        {
            if (SceneManager.GetSceneByName("GachaBall").isLoaded)
            {
                SceneManager.UnloadSceneAsync("GachaBall");
            }
            SceneManager.LoadScene("GachaBall", LoadSceneMode.Additive);
        }

        /// <summary>
        /// The first two outcomes mark the rating as done and report true; the third stores false
        /// and reports false; the last reports false without touching the stored flag. The callback
        /// is optional.
        /// </summary>
        public void ShowRateUs(Action<bool> callback = null)
        {
            AlbezaController.Instance.ShowRateUs(
                "com.norvovex.lineandwater",
                Localization.GetText("rate_us_title"),
                Localization.GetText("rate_us_content"),
                Localization.GetText("rate_us_rate_now"),
                Localization.GetText("rate_us_decline"),
                Localization.GetText("rate_us_remind"),
                () =>
                {
                    SecurePrefs.SetBool(RatePrefsKey, true);
                    if (callback != null) callback(true);
                },
                () =>
                {
                    SecurePrefs.SetBool(RatePrefsKey, true);
                    if (callback != null) callback(true);
                },
                () =>
                {
                    SecurePrefs.SetBool(RatePrefsKey, false);
                    if (callback != null) callback(false);
                },
                () =>
                {
                    if (callback != null) callback(false);
                }
            );
        }

        /// <summary>
        /// Same fade-then-load pattern as OpenShop, for the settings scene.
        /// </summary>
        public void OpenSettings()
        {
            Singleton<AlbezaController>.Instance.DisableInput();

            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();
                SceneManager.LoadScene("Settings", LoadSceneMode.Additive);
            });
        }

        /// <summary>
        /// Skipped while SessionOrder is below interstitial/min_session, or while fewer than
        /// rewarded_delay seconds have passed since a rewarded ad finished. With the default of 60,
        /// an ad finished at Time.time 100 blocks interstitials until 160.
        /// </summary>
        public void ShowInterstitialAd()
        {
            if (SessionOrder < RemoteVars.Get<int>("interstitial", "min_session"))
            {
                return;
            }

            if (Time.time - lastRewardedAdWatched < RemoteVars.Get<float>("interstitial", "rewarded_delay"))
            {
                return;
            }

            Singleton<AlbezaController>.Instance.ShowInterstitialAd();
        }

        /// <summary>
        /// If no rewarded ad is available the click is counted, but the request is still passed on.
        /// The finish time is recorded before the caller's callback runs, and it feeds the
        /// interstitial delay.
        /// </summary>
        public void ShowRewardedAd(System.Action callback, string source)
        {
            if (!Singleton<AlbezaController>.Instance.IsRewardedAdAvailable)
            {
                SecurePrefs.AddLong(TkClickNoAds, 1);
            }
            Singleton<AlbezaController>.Instance.ShowRewardedAd(() =>
            {
                lastRewardedAdWatched = Time.time;
                callback();
            }, source);
        }

        /// <summary>
        /// Needs initialised SecurePrefs. When cloud data exists, the player confirms, local prefs
        /// are replaced and the Main scene reloads; without data only a notice is shown.
        /// </summary>
        public void LoadFromCloud()
        {
            if (!SecurePrefs.IsInitialized)
            {
                return;
            }

            byte[] bytes = CloudPrefs.GetBytes(CloudDataPrefsKey);
            if (bytes != null && bytes.Length > 0)
            {
                MNPopup popup = new MNPopup(Localization.GetText("Load"), Localization.GetText("cloud_load_success"));
                popup.AddAction(Localization.GetText("ok"), () => 
                {
                    try
                    {
                        // Consent choices are read before Deserialize overwrites the prefs and
                        // written back afterwards, so loading a cloud save keeps the consent given
                        // on this device.
                        bool analyticsConsent = Singleton<AlbezaController>.Instance.AnalyticsConsent;
                        bool adsConsent = Singleton<AlbezaController>.Instance.AdsConsent;
                        SecurePrefs.Deserialize(bytes);
                        SecurePrefs.SetBool("gdpr_analytics", analyticsConsent);
                        SecurePrefs.SetBool("gdpr_ads", adsConsent);
                        PanelFade.Show(() =>
                        {
                            // Single mode reloads Main from scratch, so the game restarts with the
                            // restored prefs.
                            SceneManager.LoadScene("Main", LoadSceneMode.Single);
                        });
                    }
                    catch (Exception exception)
                    {
                        // A failed parse is only logged; the consent values are written after
                        // Deserialize, so they are not rewritten when it throws.
                        Debug.LogError("Error parsing save file: " + exception.Message);
                    }
                });
                popup.Show();
            }
            else
            {
                MNPopup popup = new MNPopup(Localization.GetText("Load"), Localization.GetText("cloud_load_no_data"));
                popup.AddAction(Localization.GetText("ok"), () => { });
                popup.Show();
            }
        }

        /// <summary>
        /// Uploads a serialised copy of the prefs and reports the result of Synchronize in a popup.
        /// </summary>
        public void SaveToCloud()
        {
            if (!SecurePrefs.IsInitialized)
            {
                return;
            }
            
            CloudPrefs.SetBytes(CloudDataPrefsKey, SecurePrefs.Serialize());
            if (CloudPrefs.Synchronize())
            {
                MNPopup popup = new MNPopup(Localization.GetText("save"), Localization.GetText("cloud_save_success"));
                popup.AddAction(Localization.GetText("ok"), () => { });
                popup.Show();
            }
            else
            {
                MNPopup popup = new MNPopup(Localization.GetText("error"), Localization.GetText("cloud_save_error"));
                popup.AddAction(Localization.GetText("ok"), () => { });
                popup.Show();
            }
        }

        /// <summary>
        /// Copies the 18-slot template, swaps each position with a random one, and stores the
        /// result as comma-separated enum numbers such as 0,3,0,1; the string is returned so the
        /// caller can use it without reading prefs again.
        /// </summary>
        private string RenewFreePrizeCycle()
        {
            List<FreePrizeType> cycle = new List<FreePrizeType>(freePrizeCycleTemplate);
            for (int i = 0; i < cycle.Count; i++)
            {
                int j = UnityEngine.Random.Range(0, cycle.Count);
                FreePrizeType swapper = cycle[i];
                cycle[i] = cycle[j];
                cycle[j] = swapper;
            }

            string[] prizeValues = new string[cycle.Count];
            for (int i = 0; i < cycle.Count; i++)
            {
                prizeValues[i] = ((int)cycle[i]).ToString();
            }

            string result = string.Join(",", prizeValues);
            SecurePrefs.SetString(FreePrizeCyclePrefsKey, result);
            return result;
        }

        /// <summary>
        /// Picks the next free prize. A returning player first gets a random cosmetic and then a
        /// GachaBall; remote free_prize_mode 1 picks uniformly from all five types; otherwise the
        /// stored shuffled cycle is walked.
        /// </summary>
        public FreePrizeType GetCurrentFreePrizeType()
        {
            if (isOldUser == 1)
            {
                isOldUser = 2;
                FreePrizeType[] cosmeticPrizes = { FreePrizeType.CosmeticWater, FreePrizeType.CosmeticGlass, FreePrizeType.CosmeticPen };
                return cosmeticPrizes[UnityEngine.Random.Range(0, cosmeticPrizes.Length)];
            }
            else if (isOldUser == 2)
            {
                isOldUser = 0;
                return FreePrizeType.GachaBall;
            }

            int mode = RemoteVars.Get<int>("ads", "free_prize_mode");
            if (mode == 1)
            {
                FreePrizeType[] prizes = { FreePrizeType.Gacha, FreePrizeType.GachaBall, FreePrizeType.CosmeticWater, FreePrizeType.CosmeticGlass, FreePrizeType.CosmeticPen };
                return prizes[UnityEngine.Random.Range(0, prizes.Length)];
            }

            string cycleStr = SecurePrefs.GetString(FreePrizeCyclePrefsKey);
            // A new shuffle is made only when no cycle string is stored; after the index reaches
            // the end it wraps to 0 and the same stored order repeats.
            if (string.IsNullOrEmpty(cycleStr))
            {
                cycleStr = RenewFreePrizeCycle();
            }

            string[] cycleSplitted = cycleStr.Split(',');
            List<FreePrizeType> cycle = new List<FreePrizeType>(cycleSplitted.Length);
            for (int i = 0; i < cycleSplitted.Length; i++)
            {
                int prizeValue = 0;
                // Unparsable entries become 0, which is Gacha.
                if (!int.TryParse(cycleSplitted[i], out prizeValue))
                {
                    prizeValue = 0;
                }
                cycle.Add((FreePrizeType)prizeValue);
            }

            // Index of the next slot; at 18 (the cycle count) or more it restarts at 0. Each call
            // saves index + 1, e.g. reading 17 returns the last prize and stores 18, so the next
            // call wraps.
            int index = SecurePrefs.GetInt(FreePrizeCycleIndexPrefsKey);
            if (index >= cycle.Count)
            {
                index = 0;
            }

            FreePrizeType prize = cycle[index];
            index++;
            SecurePrefs.SetInt(FreePrizeCycleIndexPrefsKey, index);

            return prize;
        }

        /// <summary>
        /// Pushes the equipped water cosmetic's color to both the water camera and the static Ice
        /// color, so both use the same color.
        /// </summary>
        public void ApplyWaterColor()
        {
            Color color = Cosmetics.GetUsedWater().color;
            SceneSingleton<WaterCamera>.Instance.SetColor(color);
            Ice.color = color;
        }

        /// <summary>
        /// Clears the static water and ice collections kept by Pipe and FreezeItem.
        /// </summary>
        public void ClearSpawnedObjects()
        {
            Pipe.ClearWaters();
            FreezeItem.ClearIces();
        }
    }
}
