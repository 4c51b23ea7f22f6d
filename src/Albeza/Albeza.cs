using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Five;
#if UNITY_PURCHASING
using UnityEngine.Purchasing;
#endif
using Random = UnityEngine.Random;

namespace Albeza
{
    public class JsonData
    {
        public string orderId;
        public string packageName;
        public string productId;
        public long purchaseTime;
        public int purchaseState;
        public string purchaseToken;
    }

    public class PayloadData
    {
        public JsonData JsonData;

        public string signature;
        public string json;

        public static PayloadData FromJson(string json)
        {
            PayloadData payloadData = JsonUtility.FromJson<PayloadData>(json);
            payloadData.JsonData = JsonUtility.FromJson<JsonData>(payloadData.json);
            return payloadData;
        }
    }
    
    public class GooglePurchase
    {
        public PayloadData PayloadData;

        public string Store;
        public string TransactionID;
        public string Payload;
        
        public static GooglePurchase FromJson(string json)
        {
            GooglePurchase purchase = JsonUtility.FromJson<GooglePurchase>(json);
            purchase.PayloadData = Albeza.PayloadData.FromJson(purchase.Payload);
            return purchase;
        }
    }

    public class ApplePurchase
    {
        public string Store;
        public string TransactionID;
        public string Payload;

        public static ApplePurchase FromJson(string json)
        {
            ApplePurchase purchase = JsonUtility.FromJson<ApplePurchase>(json);
            return purchase;
        }
    }

    public class HapticManager
    {
        int hapticFeedbackKey;
        AndroidJavaObject unityPlayer;
        float lastTaptic;
        
        public bool Execute(float power)
        {
            return false;
        }
    }

    /// <summary>
    /// Game settings.
    /// </summary>
    public sealed class AlbezaSettings
    {
        public const string MaxInterstitialAdId = "YOUR_MAX_INTERSTITIAL_AD_UNIT_ID";
        public const string MaxRewardedAdId = "YOUR_MAX_REWARDED_AD_UNIT_ID";
        public const string MaxBannerAdId = "YOUR_MAX_BANNER_AD_UNIT_ID";

        public const string AppsFlyerAppId = "YOUR_APPSFLYER_APP_ID";
        public const string AppsFlyerSDKKey = "YOUR_APPSFLYER_SDK_KEY";

        public const string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

        public const int SwrveAppId = 0;
        public const string SwrveApiKey = "YOUR_SWRVE_API_KEY";

        public const string MaxSDKKey = "YOUR_MAX_SDK_KEY";

    }
    
    public sealed class Tracker : Singleton<Tracker>
    {
        #region Constant Definitions
        public const string PrefsActiveTime = "TRB_PlayActiveTime";
        public const string PrefsFirstSessionTime = "TRB_FirstSessionTime";
        public const string PrefsFirstSessionBuildVersion = "TRB_FirstSessionBuildVersion";
        public const string PrefsFirstSessionPlayTime = "TRB_FirstSessionPlayTime";
        #endregion

        #region Static Props
        public const string TrackerPrefix = "TR_";

        static bool isInstantiated;
        static DateTime? instantiateTime;
        static DateTime? lastTrackTime;
        static float lastUserUpdate = -10f;
        static bool isFirstSession;
        
        /// <summary>
        /// Set this variable to control ready value. When set to null, the ready value is default to true.
        /// </summary>
        public static Func<bool> isReadyValidation;
        public static Action<string, Dictionary<string, string>> onEventLogged;
        public static Action<Dictionary<string, string>> onUserPropertiesUpdated;
        public static Action<Dictionary<string, string>> onUserPropertiesReady;
        public static Action<Dictionary<string, object>> onPayloadBasicCreated;
        public static Action<Dictionary<string, object>> onPayloadIAPCreated;

        public static bool IsInstantiated
        {
            get
            {
                return isInstantiated;
            }
        }
        
        public static bool IsReady
        {
            get 
            {
                if (!SecurePrefs.IsInitialized)
                    return false;
                if (!isInstantiated)
                    return false;
                return isReadyValidation == null || isReadyValidation();
            }
        }
        
        public static long CurrentPlayTimeActive
        {
            get
            {
                if (instantiateTime == null)
                    instantiateTime = DateTime.UtcNow;
                return DateTime.UtcNow.Ticks - instantiateTime.GetValueOrDefault().Ticks;
            }
        }

        public static long PlayTimeActive
        {
            get
            {
                InitializeSession();
                long playtime = SecurePrefs.AddLong(PrefsActiveTime, DateTime.UtcNow.Ticks - lastTrackTime.GetValueOrDefault().Ticks);
                lastTrackTime = DateTime.UtcNow;
                return playtime;
            }
        }
        
        public static long PlayTimeTotal
        {
            get
            {
                long total = DateTime.UtcNow.Ticks - SecurePrefs.GetLong(PrefsFirstSessionTime);
                if (total < PlayTimeActive)
                    total = PlayTimeActive;
                return total;
            }
        }

        static List<LogQueue> logQueue = new List<LogQueue>();

        private struct LogQueue
        {
            public string name;
            public Dictionary<string, object>[] payloads;
        }
        #endregion
        
        public static long GetOrder(string key)
        {
            return SecurePrefs.GetLong(TrackerPrefix + key);
        }
        
        public static long AddOrder(string key, long amount)
        {
            return SecurePrefs.AddLong(TrackerPrefix + key, amount);
        }
        
        public static string Decimal(double v)
        {
            return $"{v:0.00}";
        }
        
        public static string Decimal3(double v)
        {
            return $"{v:0.000}";
        }
        
        public static Dictionary<string, object> PayloadBasic()
        {
            float hoursPlayedActive = PlayTimeActive / 3.6e10f;
            float hoursPlayedTotal = PlayTimeTotal / 3.6e10f;
            var payload = new Dictionary<string, object>()
            {
                { "playtimeActive", Decimal(hoursPlayedActive) },
                { "playtimeTotal", Decimal(hoursPlayedTotal) },
                { "sendTrackEventOrder", AddOrder("sendTrackEventOrder", 1) },
            };
            onPayloadBasicCreated?.Invoke(payload);
            return payload;
        }
        
        public static Dictionary<string, object> PayloadIAP(string id, string iapCurrency, decimal iapPrice, bool addOrder)
        {
            var payload = new Dictionary<string, object>()
            {
                { "iapID", id },
                { "iapCurrency", iapCurrency },
                { "iapPrice", iapPrice },
                { "iapOrder", AddOrder("iapOrder", addOrder ? 1 : 0) },
            };
            onPayloadIAPCreated?.Invoke(payload);
            return payload;
        }

        public static Dictionary<string, object> PayloadWatchVideo(string source)
        {
            var payload = new Dictionary<string, object>
            {
                {"watchVideoSource", source},
                {"watchVideoOrder", AddOrder("watchVideoOrder", 1)},
            };
            return payload;
        }
        
        public static Dictionary<string, object> PayloadRequestInterstitial()
        {
            var payload = new Dictionary<string, object>
            {
                {"interstitialRequestOrder", AddOrder("interstitialRequestOrder", 1)},
            };
            return payload;
        }

        public static Dictionary<string, object> PayloadInterstitial()
        {
            var payload = new Dictionary<string, object>
            {
                {"interstitialOrder", AddOrder("interstitialOrder", 1)},
            };
            return payload;
        }

        public static void InitializeSession()
        {
            if (lastTrackTime == null)
            {
                lastTrackTime = DateTime.UtcNow;
                isFirstSession = !SecurePrefs.HasKey(PrefsFirstSessionTime);
                if (isFirstSession)
                {
                    SecurePrefs.SetLong(PrefsFirstSessionTime, DateTime.UtcNow.Ticks);
                    SecurePrefs.SetString(PrefsFirstSessionBuildVersion, Application.version);
                }
            }
        }

        // Loading methods
        void Start()
        {
            isInstantiated = true;

            if (instantiateTime == null)
                instantiateTime = DateTime.UtcNow;

            InitializeSession();
        }

        public void ForceResetInstantiateTime()
        {
            instantiateTime = DateTime.UtcNow;
        }

        public void FlushLogQueue()
        {
            if (!IsReady)
                return;
            while (logQueue.Count > 0)
            {
                var queue = logQueue[0];
                logQueue.RemoveAt(0);
                Instance.Log(queue.name, queue.payloads);
            }
        }

        /// <summary>
        /// Reports user properties such as build versions and first session play time.
        /// </summary>
        public void UpdateUserProperties()
        {
            if (!IsReady)
                return;
            if (Time.realtimeSinceStartup - lastUserUpdate < 10f)
                return;

            var properties = new Dictionary<string, string>();
            properties["user.installBuildVersion"] = SecurePrefs.GetString(PrefsFirstSessionBuildVersion);
            properties["user.currentBuildVersion"] = Application.version;

            if (isFirstSession)
            {
                long sessionTime = (DateTime.UtcNow.Ticks - SecurePrefs.GetLong(PrefsFirstSessionTime))
                    / TimeSpan.TicksPerMinute;
                properties["user.playtimeFirstSession"] = sessionTime.ToString();
                SecurePrefs.SetLong(PrefsFirstSessionPlayTime, sessionTime);
            }
            else
            {
                properties["user.playtimeFirstSession"] = SecurePrefs.GetLong(PrefsFirstSessionPlayTime).ToString();
            }

            onUserPropertiesUpdated?.Invoke(properties);
            onUserPropertiesReady?.Invoke(properties);
            lastUserUpdate = Time.realtimeSinceStartup;
        }

        public void Log(string name, params Dictionary<string, object>[] payloads)
        {
            if (!IsReady)
            {
                logQueue.Add(new LogQueue() { name = name, payloads = payloads });
                return;
            }

            var data = new Dictionary<string, string>();
            for (int i = 0; i < payloads.Length; i++)
                foreach (var ele in payloads[i])
                    data[ele.Key] = ele.Value.ToString();
            
            onEventLogged?.Invoke(name, data);
        }
    }
}
