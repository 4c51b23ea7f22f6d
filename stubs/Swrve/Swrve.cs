// Stands in for the Swrve SDK (global SwrveComponent, namespace SwrveUnity): events are logged; no remote values, so resources answer their defaults.
using System;
using System.Collections.Generic;
using System.Linq;
using SwrveUnity;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    public static SwrveComponent Instance { get; private set; }

    public SwrveSDK SDK;

    private void Awake()
    {
        Instance = this;
    }

    public void Init(int appId, string apiKey, SwrveConfig config = null)
    {
        Debug.Log("[Swrve] Init " + appId);
        SDK = new SwrveSDK();
        SDK.Initialised = true;
        SwrveSDK sdk = SDK;
        Engine.Schedule(1, () =>
        {
            if (sdk.ResourcesUpdatedCallback != null)
            {
                sdk.ResourcesUpdatedCallback();
            }
        });
    }
}

namespace SwrveUnity
{
    public enum AndroidPushProvider
    {
        GOOGLE_FIREBASE
    }

    public class SwrveConfig
    {
        public bool PushNotificationEnabled;
        public AndroidPushProvider AndroidPushProvider;
        public string AndroidPushNotificationTitle;
        public string AndroidPushNotificationIconId;
        public string AndroidPushNotificationLargeIconId;
        public string AndroidPushNotificationMaterialIconId;
    }

    public interface ISwrvePushNotificationListener
    {
        void OnNotificationReceived(Dictionary<string, object> notificationJson);
        void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
    }

    public class SwrveResourceManager
    {
        public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
        {
            return defaultValue;
        }
    }

    public class SwrveSDK
    {
        public ISwrvePushNotificationListener PushNotificationListener;
        public Action ResourcesUpdatedCallback;
        public SwrveResourceManager ResourceManager = new SwrveResourceManager();

        public bool Initialised { get; internal set; }

        public string UserId
        {
            get
            {
                return "swrve-user-0000";
            }
        }

        public virtual void NamedEvent(string name, Dictionary<string, string> payload = null)
        {
            Debug.Log("[Swrve] NamedEvent " + name + Format(payload));
        }

        public virtual void UserUpdate(Dictionary<string, string> attributes)
        {
            Debug.Log("[Swrve] UserUpdate" + Format(attributes));
        }

        public virtual void IapGooglePlay(string productId, double productPrice, string currency, string purchaseData, string dataSignature)
        {
            Debug.Log("[Swrve] IapGooglePlay " + productId + " " + productPrice + " " + currency);
        }

        public virtual bool SendQueuedEvents()
        {
            Debug.Log("[Swrve] SendQueuedEvents");
            return true;
        }

        private static string Format(Dictionary<string, string> values)
        {
            return values == null || values.Count == 0 ? "" : " " + string.Join(", ", values.Select(p => p.Key + "=" + p.Value));
        }
    }
}
