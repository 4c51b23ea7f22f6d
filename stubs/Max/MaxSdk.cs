// Stands in for the AppLovin MAX SDK: it initialises on the next frame with the consent state that the start gives (the
// player's region), an ad is always ready, and shown ads run their callbacks on the next frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaxSdkBase
{
    public enum ConsentDialogState
    {
        Unknown,
        Applies,
        DoesNotApply
    }

    public enum BannerPosition
    {
        TopCenter,
        BottomCenter
    }

    public class SdkConfiguration
    {
        public MaxSdkBase.ConsentDialogState ConsentDialogState;
    }

    public struct Reward
    {
        public string Label;
        public int Amount;
    }
}

public class MaxSdkAndroid : MaxSdkBase
{
    private static bool initialized;
    public static ConsentDialogState Consent = ConsentDialogState.DoesNotApply;
    internal static Dictionary<string, BannerPosition> banners = new Dictionary<string, BannerPosition>();
    internal static HashSet<string> visibleBanners = new HashSet<string>();

    public static void SetSdkKey(string sdkKey)
    {
        Debug.Log("[MAX] SetSdkKey");
    }

    public static void InitializeSdk(string[] adUnitIds = null)
    {
        Debug.Log("[MAX] InitializeSdk");
        Engine.Schedule(1, () =>
        {
            initialized = true;
            MaxSdkCallbacks.SdkInitialized(new SdkConfiguration { ConsentDialogState = Consent });
        });
    }

    public static bool IsInitialized()
    {
        return initialized;
    }

    public static void SetHasUserConsent(bool hasUserConsent)
    {
        Debug.Log("[MAX] SetHasUserConsent " + hasUserConsent);
    }

    public static void LoadInterstitial(string adUnitIdentifier)
    {
        Debug.Log("[MAX] LoadInterstitial " + adUnitIdentifier);
        Engine.Schedule(1, () => MaxSdkCallbacks.InterstitialLoaded(adUnitIdentifier));
    }

    public static void LoadRewardedAd(string adUnitIdentifier)
    {
        Debug.Log("[MAX] LoadRewardedAd " + adUnitIdentifier);
        Engine.Schedule(1, () => MaxSdkCallbacks.RewardedAdLoaded(adUnitIdentifier));
    }

    public static bool IsInterstitialReady(string adUnitIdentifier)
    {
        return initialized;
    }

    public static bool IsRewardedAdReady(string adUnitIdentifier)
    {
        return initialized;
    }

    public static void ShowInterstitial(string adUnitIdentifier)
    {
        Debug.Log("[MAX] ShowInterstitial " + adUnitIdentifier);
        Engine.Schedule(1, () => MaxSdkCallbacks.InterstitialDisplayed(adUnitIdentifier));
        Engine.Schedule(2, () => MaxSdkCallbacks.InterstitialHidden(adUnitIdentifier));
    }

    public static void ShowRewardedAd(string adUnitIdentifier)
    {
        Debug.Log("[MAX] ShowRewardedAd " + adUnitIdentifier);
        Engine.Schedule(1, () => MaxSdkCallbacks.RewardedAdDisplayed(adUnitIdentifier));
        Engine.Schedule(2, () => MaxSdkCallbacks.RewardedAdReceivedReward(adUnitIdentifier, new Reward { Label = "reward", Amount = 1 }));
        Engine.Schedule(3, () => MaxSdkCallbacks.RewardedAdHidden(adUnitIdentifier));
    }

    public static void CreateBanner(string adUnitIdentifier, BannerPosition bannerPosition)
    {
        Debug.Log("[MAX] CreateBanner " + adUnitIdentifier + " " + bannerPosition);
        banners[adUnitIdentifier] = bannerPosition;
    }

    public static void ShowBanner(string adUnitIdentifier)
    {
        Debug.Log("[MAX] ShowBanner " + adUnitIdentifier);
        visibleBanners.Add(adUnitIdentifier);
    }

    public static void HideBanner(string adUnitIdentifier)
    {
        Debug.Log("[MAX] HideBanner " + adUnitIdentifier);
        visibleBanners.Remove(adUnitIdentifier);
    }

    public static void DestroyBanner(string adUnitIdentifier)
    {
        Debug.Log("[MAX] DestroyBanner " + adUnitIdentifier);
        banners.Remove(adUnitIdentifier);
        visibleBanners.Remove(adUnitIdentifier);
    }
}

public static class MaxSdkCallbacks
{
    public static event Action<MaxSdkBase.SdkConfiguration> OnSdkInitializedEvent;
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string, int> OnInterstitialLoadFailedEvent;
    public static event Action<string> OnInterstitialDisplayedEvent;
    public static event Action<string> OnInterstitialHiddenEvent;
    public static event Action<string> OnRewardedAdLoadedEvent;
    public static event Action<string, int> OnRewardedAdLoadFailedEvent;
    public static event Action<string> OnRewardedAdDisplayedEvent;
    public static event Action<string, MaxSdkBase.Reward> OnRewardedAdReceivedRewardEvent;
    public static event Action<string> OnRewardedAdHiddenEvent;
    public static event Action<string> OnBannerAdLoadedEvent;
    public static event Action<string, int> OnBannerAdLoadFailedEvent;

    internal static void SdkInitialized(MaxSdkBase.SdkConfiguration configuration)
    {
        OnSdkInitializedEvent?.Invoke(configuration);
    }

    internal static void InterstitialLoaded(string adUnitIdentifier)
    {
        OnInterstitialLoadedEvent?.Invoke(adUnitIdentifier);
    }

    internal static void InterstitialDisplayed(string adUnitIdentifier)
    {
        OnInterstitialDisplayedEvent?.Invoke(adUnitIdentifier);
    }

    internal static void InterstitialHidden(string adUnitIdentifier)
    {
        OnInterstitialHiddenEvent?.Invoke(adUnitIdentifier);
    }

    internal static void RewardedAdLoaded(string adUnitIdentifier)
    {
        OnRewardedAdLoadedEvent?.Invoke(adUnitIdentifier);
    }

    internal static void RewardedAdDisplayed(string adUnitIdentifier)
    {
        OnRewardedAdDisplayedEvent?.Invoke(adUnitIdentifier);
    }

    internal static void RewardedAdReceivedReward(string adUnitIdentifier, MaxSdkBase.Reward reward)
    {
        OnRewardedAdReceivedRewardEvent?.Invoke(adUnitIdentifier, reward);
    }

    internal static void RewardedAdHidden(string adUnitIdentifier)
    {
        OnRewardedAdHiddenEvent?.Invoke(adUnitIdentifier);
    }
}

public static class MaxSdkUtils
{
}
