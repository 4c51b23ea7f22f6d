/*
 * In-app purchase facade over Unity IAP: the store listener behind IAPLauncher. It keeps the store's
 * products, runs a purchase and calls back once the store answers, validates receipts through
 * customReceiptValidation and announces validated products before the purchase callback, so the goods
 * are granted by then. Prices, currency and subscription state come from the store's products.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Five
{
    public sealed class IAPManager : IStoreListener
    {
        public enum PurchaseResult
        {
            Success,
            Failed,
            Cancelled
        }

        private static IAPManager instance;

        public static IAPManager Instance
        {
            get { return instance ?? (instance = new IAPManager()); }
        }

        public Func<PurchaseEventArgs, bool> customReceiptValidation;
        public Action<bool> onInitialized;
        public Action<string> onReceiptValidated;
        public Action<bool> onPurchaseFailed;

        private IStoreController controller;
        private IExtensionProvider extensions;
        private readonly Dictionary<string, Action<PurchaseResult>> pending = new Dictionary<string, Action<PurchaseResult>>();
        private readonly Dictionary<string, SubscriptionInfo> subscriptions = new Dictionary<string, SubscriptionInfo>();

        public bool IsInitialized { get; private set; }

        public void Purchase(string productId, Action<PurchaseResult> callback)
        {
            if (!IsInitialized || GetProduct(productId) == null)
            {
                if (callback != null)
                {
                    callback(PurchaseResult.Failed);
                }
                return;
            }
            pending[productId] = callback;
            controller.InitiatePurchase(productId);
        }

        public void Restore(Action<bool> callback)
        {
            if (!IsInitialized)
            {
                callback(false);
                return;
            }
            extensions.GetExtension<IAppleExtensions>().RestoreTransactions(callback);
        }

        public bool IsProductSubscription(string productId)
        {
            Product product = GetProduct(productId);
            return product != null && product.definition.type == ProductType.Subscription;
        }

        public string GetProductCompletePrice(string productId)
        {
            Product product = GetProduct(productId);
            return product == null ? string.Empty : product.metadata.localizedPriceString;
        }

        public decimal GetProductLocalizedPrice(string productId)
        {
            Product product = GetProduct(productId);
            return product == null ? 0m : product.metadata.localizedPrice;
        }

        public string GetProductIsoCurrency(string productId)
        {
            Product product = GetProduct(productId);
            return product == null ? string.Empty : product.metadata.isoCurrencyCode;
        }

        public void RefreshSubscriptionInfo()
        {
            subscriptions.Clear();
            if (!IsInitialized)
            {
                return;
            }
            foreach (Product product in controller.products.all)
            {
                if (product.definition.type == ProductType.Subscription && !string.IsNullOrEmpty(product.receipt))
                {
                    subscriptions[product.definition.id] = new SubscriptionInfo(product.definition.id);
                }
            }
        }

        public SubscriptionInfo GetSubscriptionInfo(string productId)
        {
            SubscriptionInfo info;
            return subscriptions.TryGetValue(productId, out info) ? info : null;
        }

        private Product GetProduct(string productId)
        {
            return controller == null ? null : controller.products.WithID(productId);
        }

        private void Answer(string productId, PurchaseResult result)
        {
            Action<PurchaseResult> callback;
            if (productId != null && pending.TryGetValue(productId, out callback))
            {
                pending.Remove(productId);
                if (callback != null)
                {
                    callback(result);
                }
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;
            IsInitialized = true;
            if (onInitialized != null)
            {
                onInitialized(true);
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            if (onInitialized != null)
            {
                onInitialized(false);
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string productId = e.purchasedProduct.definition.id;
            if (customReceiptValidation == null || customReceiptValidation(e))
            {
                if (onReceiptValidated != null)
                {
                    onReceiptValidated(productId);
                }
                Answer(productId, PurchaseResult.Success);
            }
            else
            {
                Answer(productId, PurchaseResult.Failed);
            }
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            bool cancelled = p == PurchaseFailureReason.UserCancelled;
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(cancelled);
            }
            Answer(i == null ? null : i.definition.id, cancelled ? PurchaseResult.Cancelled : PurchaseResult.Failed);
        }
    }
}
