/*
 * Shows the VIP subscription offer with weekly, monthly and yearly items. Start fills the perk
 * texts from remote values, links each item's click to its purchase, and draws prices. If
 * IAPManager is not ready yet, loading text is shown, and Update polls until it is ready and then
 * redraws once. A purchase always redraws the items; on success it shows a thank-you popup and
 * unloads the scene named in sceneName. Escape also closes it.
 */
using System;
using DG.Tweening;
using TMPro;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
    public class VIPPromoController : SceneSingleton<VIPPromoController>
    {
        /// <summary>
        /// Cached IAP readiness; Update compares it to the live flag so the redraw happens only on
        /// the change to ready.
        /// </summary>
        bool isInitialized;

        public RectTransform window;

        public TextMeshProUGUI perkRewardCoinsText;
        public TextMeshProUGUI perkRewardHintsText;
        public TextMeshProUGUI perkBonusCoinsText;

        public ShopVIPItem vipWeekly;
        public ShopVIPItem vipMonthly;
        public ShopVIPItem vipYearly;

        public RectTransform panelAgreementiOS;

        public TextMeshProUGUI trialText;

        public string sceneName;

        void Start()
        {
            window.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10, 1).SetEase(Ease.OutBack);

            vipWeekly.onClick.AddListener(SubscribeWeekly);
            vipMonthly.onClick.AddListener(SubscribeMonthly);
            vipYearly.onClick.AddListener(SubscribeYearly);

            perkRewardCoinsText.text = RemoteVars.Get<int>("happy_subscription", "daily_coins").ToString();
            perkRewardHintsText.text = RemoteVars.Get<int>("happy_subscription", "daily_hints").ToString();
            // The multiplier becomes a bonus percentage: 1.25 gives (0.25 × 100) rounded = 25,
            // shown as "25%".
            perkBonusCoinsText.text = Mathf.RoundToInt((RemoteVars.Get<float>("happy_subscription", "coins_multiplier") - 1f) * 100) + "%";

            // Read before the first redraw so the items choose between prices and loading text.
            isInitialized = IAPManager.Instance.IsInitialized;
            
            UpdateSubcriptionUI();
        }

        void Update()
        {
            if (!isInitialized && IAPManager.Instance.IsInitialized)
            {
                isInitialized = true;
                UpdateSubcriptionUI();
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// Marks every item unsubscribed with its price, or with upper-case loading text, then
        /// re-marks the item whose id matches the current SubscriptionId as subscribed. If no id
        /// matches, all three stay unsubscribed.
        /// </summary>
        void UpdateSubcriptionUI()
        {
            vipWeekly.MarkUnsubscribed(!isInitialized ? Localization.GetText("loading_ellipsis").ToUpper() : IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.weekly")));
            vipMonthly.MarkUnsubscribed(!isInitialized ? Localization.GetText("loading_ellipsis").ToUpper() : IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.monthly")));
            vipYearly.MarkUnsubscribed(!isInitialized ? Localization.GetText("loading_ellipsis").ToUpper() : IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.yearly")));

            // Days left come from integer division of ticks by TicksPerDay, so 2 days 20 hours
            // shows "2".
            string durationText = isInitialized ? Localization.GetText("time_remaining", new System.Collections.Generic.Dictionary<string, string>() { { "0", (AppController.Instance.SubscriptionRemainingTime.Ticks / TimeSpan.TicksPerDay).ToString() } }) : Localization.GetText("loading_ellipsis").ToUpper();

            if (AppController.Instance.SubscriptionId == AppController.IapId("subscription.happy.weekly"))
            {
                vipWeekly.MarkSubscribed(durationText);
            }
            else if (AppController.Instance.SubscriptionId == AppController.IapId("subscription.happy.monthly"))
            {
                vipMonthly.MarkSubscribed(durationText);
            }
            else if (AppController.Instance.SubscriptionId == AppController.IapId("subscription.happy.yearly"))
            {
                vipYearly.MarkSubscribed(durationText);
            }
            
            // The trial text always quotes the weekly product's price.
            trialText.text = Localization.GetText("vip_trial_text", new System.Collections.Generic.Dictionary<string, string>() { { "0", IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.weekly")) } });
        }

        /// <summary>
        /// The result callback redraws first, so the items reflect the new state whatever the
        /// outcome.
        /// </summary>
        public void Subscribe(string id)
        {
            IAPManager.Instance.Purchase(id, (result) => {
                UpdateSubcriptionUI();

                if (result == IAPManager.PurchaseResult.Success)
                {
                    var popup = new MNPopup(Localization.GetText("vip_membership"), Localization.GetText("thank_you_iap"));
                    popup.AddAction(Localization.GetText("ok"), () => {});
                    popup.Show();

                    // The window closes only after a successful purchase.
                    Close();
                }
            });
        }

        /// <summary>
        /// Each wrapper maps one item to its product key through AppController.IapId.
        /// </summary>
        public void SubscribeWeekly()
        {
            Subscribe(AppController.IapId("subscription.happy.weekly"));

        }

        public void SubscribeMonthly()
        {
            Subscribe(AppController.IapId("subscription.happy.monthly"));

        }

        public void SubscribeYearly()
        {
            Subscribe(AppController.IapId("subscription.happy.yearly"));

        }

        /// <summary>
        /// Opens the terms of service page with Application.OpenURL.
        /// </summary>
        public void OpenTOS()
        {
            Application.OpenURL("https://lionstudios.cc/terms/");
        }

        /// <summary>
        /// Opens the privacy policy page with Application.OpenURL.
        /// </summary>
        public void OpenPrivacyPolicy()
        {
            Application.OpenURL("https://lionstudios.cc/privacy/");
        }

        public void Close()
        {
            // Unloads by the inspector-set sceneName, not by this object's own scene.
            SceneManager.UnloadSceneAsync(sceneName);
        }
    }
}
