// Stands in for the Swrve SDK (global SwrveComponent, namespace SwrveUnity): events are logged; the remote resources
// are those that the operator set in a JSON file { "<collection>": { "<id>": "<value>", ... }, ... }, else the defaults.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using SwrveUnity;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    public static SwrveComponent Instance { get; private set; }

    // The operator's resources file (the start's --remote FILE); null: no resources.
    public static string ResourcesFile;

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
        if (ResourcesFile != null)
        {
            SDK.ResourceManager.Resources = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(ResourcesFile));
        }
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
        internal Dictionary<string, Dictionary<string, JsonElement>> Resources = new Dictionary<string, Dictionary<string, JsonElement>>();

        public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
        {
            Dictionary<string, JsonElement> resource;
            JsonElement value;
            if (Resources.TryGetValue(resourceId, out resource) && resource.TryGetValue(attributeName, out value))
            {
                return (T)Convert.ChangeType(value.ToString(), typeof(T), CultureInfo.InvariantCulture);
            }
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
