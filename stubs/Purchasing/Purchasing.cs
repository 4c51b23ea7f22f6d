// Stands in for Unity IAP (UnityEngine.Purchasing): a store with no account; every purchase fails unless a test sets StoreSimulation.paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace UnityEngine.Purchasing
{
    public enum Result
    {
        True,
        False
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        UserCancelled
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    internal static class StoreSimulation
    {
        internal static bool paid;
        internal static int transactions;
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedPriceString = "$0.99", localizedPrice = 0.99m, isoCurrencyCode = "USD" };
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> list;

        internal ProductCollection(List<Product> list)
        {
            this.list = list;
        }

        public Product[] all
        {
            get
            {
                return list.ToArray();
            }
        }

        public Product WithID(string id)
        {
            return list.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : class;
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Debug.Log("[IAP] Initialize " + builder.products.Count + " products");
            var store = new Store(listener, builder.products.Select(d => new Product(d)).ToList());
            Engine.Schedule(1, () => listener.OnInitialized(store, store));
        }
    }

    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly IStoreListener listener;

        internal Store(IStoreListener listener, List<Product> products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (!StoreSimulation.paid || product == null)
            {
                Debug.Log("[IAP] InitiatePurchase " + productId + " -> declined");
                Engine.Schedule(1, () => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                return;
            }
            Debug.Log("[IAP] InitiatePurchase " + productId + " -> paid");
            Engine.Schedule(1, () =>
            {
                product.receipt = Receipt(productId);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log("[IAP] ConfirmPendingPurchase " + product.definition.id);
        }

        public T GetExtension<T>() where T : class
        {
            return this as T;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("[IAP] RestoreTransactions -> nothing to restore");
            Engine.Schedule(1, () => callback(true));
        }

        private static string Receipt(string productId)
        {
            int n = ++StoreSimulation.transactions;
            string json = "{\"orderId\":" + Quote("GPA.0000-" + n) + ",\"packageName\":" + Quote(Application.identifier ?? "")
                + ",\"productId\":" + Quote(productId) + ",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                + ",\"purchaseState\":0,\"purchaseToken\":" + Quote("token-" + n) + "}";
            string payload = "{\"json\":" + Quote(json) + ",\"signature\":\"\"}";
            return "{\"Store\":\"GooglePlay\",\"TransactionID\":" + Quote("GPA.0000-" + n) + ",\"Payload\":" + Quote(payload) + "}";
        }

        private static string Quote(string s)
        {
            return JsonSerializer.Serialize(s, JsonOptions);
        }
    }

    public class SubscriptionInfo
    {
        private readonly string productId;
        private readonly bool subscribed;
        private readonly DateTime expireDate;

        public SubscriptionInfo(string productId)
        {
            this.productId = productId;
            subscribed = StoreSimulation.paid;
            expireDate = subscribed ? DateTime.UtcNow.AddDays(7) : DateTime.UtcNow;
            Debug.Log("[IAP] SubscriptionInfo " + productId + (subscribed ? " -> subscribed" : " -> not subscribed"));
        }

        public Result isSubscribed()
        {
            return subscribed ? Result.True : Result.False;
        }

        public Result isFreeTrial()
        {
            return Result.False;
        }

        public Result isIntroductoryPricePeriod()
        {
            return Result.False;
        }

        public DateTime getExpireDate()
        {
            return expireDate;
        }

        public TimeSpan getRemainingTime()
        {
            return subscribed ? expireDate - DateTime.UtcNow : TimeSpan.Zero;
        }

        public string getProductId()
        {
            return productId;
        }
    }

    namespace Extension
    {
        public interface IPurchasingModule
        {
        }
    }
}
