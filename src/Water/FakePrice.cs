/*
 * Shows a price label 1.6 times the store's localized price for product id, prefixed with a
 * currency symbol. Until the IAP manager reports it is initialized, the label shows the localized
 * loading text, and Update retries once initialization completes. The symbol is found by searching
 * all specific cultures for a region whose ISO currency matches the product's, then cached in a
 * static field shared by every instance.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.Purchasing;

namespace Water
{
    public class FakePrice : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public string id;

        private static string currencySymbol;
        private bool isInitialized;

        private void Reset()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        private void Start()
        {
            UpdatePrice();
        }

        private void UpdatePrice()
        {
            isInitialized = Five.IAPManager.Instance.IsInitialized;

            if (isInitialized)
            {
                // Example: a localized price of 2.99 becomes 4.784, which the format below shows
                // as "4.78".
                var price = Five.IAPManager.Instance.GetProductLocalizedPrice(id) * 1.6m;

                try
                {
                    // Once any instance has set a symbol, later instances reuse it without
                    // checking their own product's currency.
                    if (string.IsNullOrEmpty(currencySymbol))
                    {
                        var region = CultureInfo.GetCultures(CultureTypes.AllCultures)
                            .Where(culture => culture.Name.Length > 0 && !culture.IsNeutralCulture)
                            .Select(culture => new { culture, region = new RegionInfo(culture.LCID) })
                            .Where(a => string.Equals(a.region.ISOCurrencySymbol, Five.IAPManager.Instance.GetProductIsoCurrency(id),
                                StringComparison.InvariantCultureIgnoreCase)).Select(a => a.region).First();

                        currencySymbol = region.CurrencySymbol;

                        if (string.IsNullOrEmpty(currencySymbol))
                        {
                            throw new Exception();
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached when no region matches (First throws), a region lookup throws, or
                    // the matched symbol is empty. The ISO code followed by a space is shown
                    // instead and cached like a found symbol.
                    currencySymbol = Five.IAPManager.Instance.GetProductIsoCurrency(id) + " ";
                }

                text.text = currencySymbol + price.ToString("#,##0.00");
            }
            else
            {
                text.text = Five.Localization.GetText("loading_ellipsis").ToUpper();
            }
        }

        private void Update()
        {
            // isInitialized holds the state seen by the last UpdatePrice, so this refreshes
            // exactly once, when the manager becomes ready.
            if (!isInitialized && Five.IAPManager.Instance.IsInitialized)
            {
                UpdatePrice();
            }
        }
    }
}
