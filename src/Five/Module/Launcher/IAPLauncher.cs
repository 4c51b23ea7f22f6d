using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace Five.Module.Launcher
{
    public class IAPLauncher : ILauncher, IStoreListener
    {
        private static bool isLaunched;
        public static bool IsLaunched
        {
            get
            {
                return isLaunched;
            }
        }

        private ConfigurationBuilder builder;
        private IStoreListener listener;
        private float progress;

        public IAPLauncher()
        {
            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        }

        public IAPLauncher SetListener(IStoreListener listener)
        {
            this.listener = listener;
            return this;
        }

        public IAPLauncher AddProduct(string id, ProductType type)
        {
            builder.AddProduct(id, type);
            return this;
        }

        public float GetProgress()
        {
            return 1f;
        }

        public void Launch(GameObject go)
        {
            if (isLaunched)
            {
                return;
            }

            if (listener == null)
            {
                Debug.LogWarning("Listener is required to initialize Unity IAP");
            }

            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            progress = 1f;
            isLaunched = true;

            listener.OnInitialized(controller, extensions);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            listener.OnInitializeFailed(error);
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            listener.OnPurchaseFailed(i, p);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            return listener.ProcessPurchase(e);
        }
    }
}
