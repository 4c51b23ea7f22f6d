// Stands in for the AppsFlyer SDK (global AppsFlyer): every call is logged; the device id is a fixed placeholder.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void setIsDebug(bool shouldEnable)
    {
        Debug.Log("[AppsFlyer] setIsDebug " + shouldEnable);
    }

    public static void setIsSandbox(bool isSandbox)
    {
        Debug.Log("[AppsFlyer] setIsSandbox " + isSandbox);
    }

    public static void setAppsFlyerKey(string key)
    {
        Debug.Log("[AppsFlyer] setAppsFlyerKey");
    }

    public static void setAppID(string appleAppId)
    {
        Debug.Log("[AppsFlyer] setAppID " + appleAppId);
    }

    public static void init(string devKey)
    {
        Debug.Log("[AppsFlyer] init");
    }

    public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
    {
        Debug.Log("[AppsFlyer] createValidateInAppListener " + aObject);
    }

    public static string getAppsFlyerId()
    {
        return "0000000000000-0000000000000000000";
    }

    public static void setCustomerUserID(string id)
    {
        Debug.Log("[AppsFlyer] setCustomerUserID " + id);
    }

    public static void setDeviceTrackingDisabled(bool state)
    {
        Debug.Log("[AppsFlyer] setDeviceTrackingDisabled " + state);
    }

    public static void stopTracking(bool isTrackingStopped)
    {
        Debug.Log("[AppsFlyer] stopTracking " + isTrackingStopped);
    }

    public static void setCollectAndroidID(bool shouldCollect)
    {
        Debug.Log("[AppsFlyer] setCollectAndroidID " + shouldCollect);
    }

    public static void setCollectIMEI(bool shouldCollect)
    {
        Debug.Log("[AppsFlyer] setCollectIMEI " + shouldCollect);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string values = eventValues == null || eventValues.Count == 0 ? "" : " " + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value));
        Debug.Log("[AppsFlyer] trackRichEvent " + eventName + values);
    }

    public static void updateServerUninstallToken(string token)
    {
        Debug.Log("[AppsFlyer] updateServerUninstallToken " + token);
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
        Debug.Log("[AppsFlyer] validateReceipt " + price + " " + currency);
    }
}

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
}
