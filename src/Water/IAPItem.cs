/*
 * Fills a store entry with the product's full price text. If a value label exists, it also shows a
 * remote integer looked up in the iap group, using the product id with the application identifier
 * prefix removed. A click requests a rewarded video and sets a callback that grants 1000 coins and
 * 5 hints.
 */
using System;
using Five;
using TMPro;
using UnityEngine;

namespace Water
{
    public class IAPItem : MonoBehaviour
    {
        public string id;
        public TextMeshProUGUI priceText;
        public TextMeshProUGUI valueText;

        void Start()
        {
            priceText.text = IAPManager.Instance.GetProductCompletePrice(id);

            if (valueText != null)
            {
                valueText.text = RemoteVars.Get<int>("iap", id.Replace(Application.identifier + ".", string.Empty)).ToString();
            }
        }

        public void OnClick()
        {
            YAdsController.ShowVideo(1, "激励视频得新手礼包");
            YAdsController.GiftAction = () =>
            {
                Singleton<AppController>.Instance.AddCoins(1000, "iap");
                Singleton<AppController>.Instance.AddHints(5, "spin");

                YAdsController.ShowToast("领取新手礼包成功");
            };
        }
    }
}
