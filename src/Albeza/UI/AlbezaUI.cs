/*
 * Provides UI buttons and a cross-promotion facade that call into the AlbezaController and
 * IAPManager singletons. ButtonEx adds a click sound and a controller event to every interactable
 * click. ButtonRemoveAds and ButtonRestore start the purchase and restore flows and hide
 * themselves based on state. Remove-ads buttons share a static onUpdate delegate, so a purchase in
 * one of them hides every enabled instance. CrossPromo lazily builds one thumbnail and one
 * interstitial implementation behind a shared interface.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Five;
using Random = UnityEngine.Random;

namespace Albeza.UI
{
	public sealed class ButtonEx : Button
	{
		/// <summary>
		/// The extra feedback runs before base handling, so the sound and onButtonExClicked fire
		/// ahead of the Button's own onClick listeners. When the button is not interactable they
		/// are skipped, but base is still called.
		/// </summary>
		public override void OnPointerClick(PointerEventData eventData)
		{
			if (interactable)
			{
				AlbezaController.Instance.PlayClickSound();
				AlbezaController.Instance.onButtonExClicked.Invoke(transform);
			}
			
			base.OnPointerClick(eventData);		
		}	
	}

	public class ButtonRemoveAds : MonoBehaviour
	{
		/// <summary>
		/// Static, so one UpdateUI call reaches every enabled remove-ads button. Each instance
		/// joins in OnEnable and leaves in OnDisable.
		/// </summary>
		public static System.Action onUpdate;
		public UnityEvent onPurchased = new UnityEvent();

		public static void UpdateUI()
		{
			if (onUpdate != null)
				onUpdate();
		}
		
		void OnEnable()
		{
			// Hides at once when remove-ads is owned and returns before subscribing. The
			// deactivation triggers OnDisable, whose removal of a handler that was never added
			// does nothing.
			if (AlbezaController.IsReady && AlbezaController.Instance.HasRemoveAds)
			{
				gameObject.SetActive(false);
				return;
			}

			onUpdate += OnUpdate;
			// GameObject.Find only returns active objects, so "Button No Ads" is hidden only if it
			// is active when this button is enabled.
			var noAdsButton = GameObject.Find("Button No Ads");
			if (noAdsButton != null)
			{
				noAdsButton.SetActive(false);
			}
			
		}
		
		void OnDisable() 
		{
			onUpdate -= OnUpdate;
		}
		
		void OnUpdate()
		{
			// Deactivating here during an UpdateUI broadcast unsubscribes this handler, but the
			// running invocation keeps its original delegate list, so the other buttons are still
			// called.
			if (AlbezaController.Instance.HasRemoveAds)
				gameObject.SetActive(false);
		}
		
		public void OnClick()
		{
			// Only a Success result counts, and other results fire nothing. onPurchased runs
			// before UpdateUI, so its listeners still see this button active.
			AlbezaController.Instance.PurchaseRemoveAds(result =>
			{
				if (result == IAPManager.PurchaseResult.Success)
				{
					onPurchased.Invoke();
					UpdateUI();
				}
			});
		}
	}

	public class ButtonRestore : MonoBehaviour
	{
		public bool forceEnabled;
		public UnityEvent onRestoreSuccess = new UnityEvent();
		public UnityEvent onRestoreFailed = new UnityEvent();

		void OnEnable()
		{
			// Stays hidden unless forceEnabled is set.
			if (!forceEnabled)
				gameObject.SetActive(false);
		}
		
		public void OnClick()
		{
			IAPManager.Instance.Restore(success => {
				if (success)
				{
					Debug.LogError("点击返回主菜单");
					// Uses localized title, message and button text when Localization is ready,
					// and fixed English strings otherwise. The popup is shown before
					// onRestoreSuccess or onRestoreFailed fires.
					if (Five.Localization.IsReady)
					{
							var popup = new MNPopup(Five.Localization.GetText("restore"), Five.Localization.GetText("restore_success"));
							popup.AddAction(Five.Localization.GetText("ok"), () => {});
							popup.Show();
					}
					 else
					{
						var popup = new MNPopup("Restore", "Transactions restored successfully!");
						popup.AddAction("Ok", () => { });
						popup.Show();
					}
					onRestoreSuccess.Invoke();
				} 
				else
				{
					if (Five.Localization.IsReady)
					{
							var popup = new MNPopup(Five.Localization.GetText("restore"), Five.Localization.GetText("restore_failed"));
							popup.AddAction(Five.Localization.GetText("ok"), () => {});
							popup.Show();
					}
					else
					{
						var popup = new MNPopup("Restore", "Failed to restore transactions");
						popup.AddAction("Ok", () => { });
						popup.Show();
					}
					onRestoreFailed.Invoke();
				}

			});
		}
	}

    public static class CrossPromo
    {
	    public interface ICrossPromo
	    {
	        void Preload(bool showOnLoad);
	        void Refresh();
	        bool IsLoaded();
	        bool IsVisible();
	        void Show(float x, float y, float width, float height, float rotation);
	        void Hide();
        }
        
        static ICrossPromo thumbnail;
	    static ICrossPromo interstitial;
    
	    public static ICrossPromo Thumbnail
	    {
	        get
	        {
	            Init();
	            return thumbnail;
	        }
	    }
    
	    public static ICrossPromo Interstitial
	    {
	        get
	        {
	            Init();
	            return interstitial;
	        }
	    }
    
	    /// <summary>
	    /// Checks only thumbnail, so both instances are built together on the first property access
	    /// and then reused.
	    /// </summary>
	    static void Init()
	    {	
		    if (thumbnail == null)
		    {
			    thumbnail = new ThumbnailImpl();
			    interstitial = new InterstitialImpl();
			    return;
		    }
	    }

	    
	    class ThumbnailImpl : ICrossPromo
        {
            AndroidJavaClass unityPlayer;
            AndroidJavaObject activity;
            AndroidJavaClass appLovinSdkClass;
            AndroidJavaObject sdk;
            
            AndroidJavaObject crossPromoView;
            AndroidJavaObject viewLayoutParams;
            
            AppLovinAdLoadListener adLoadListener;
            
            Rect rect;
            float rotation;
            
            bool addedToActivity;
            
            bool isLoading;
            /// <summary>
            /// Starts true, so IsLoaded depends only on crossPromoView being set until something
            /// clears this flag.
            /// </summary>
            bool isLoaded = true;
            bool isVisible;
            
            bool showOnLoad;
            
            void Init()
            {
            }
            
            void adLoadListener_AdReceived(AndroidJavaObject ad)
            {
            }
            
            void adLoadListener_FailedToReceiveAd(int errorCode)
            {
            }
            
            public void Preload(bool showOnLoad)
            {
            	Init();
                this.showOnLoad = showOnLoad;
            }
            
            public void Refresh()
            {
            }
            
            void LoadNextAd()
            {
            }
            
            public bool IsLoaded()
            {
            	Init();
                return crossPromoView != null && isLoaded;
            }
            
            public bool IsVisible()
            {
            	Init();
            	return isVisible;
            }
            
            public void Show(float x, float y, float width, float height, float rotation)
            {
            	Init();
            }
            
            public void Hide()
            {
            	Init();
            }

            /// <summary>
            /// Yields Wait.For(10) and then calls Refresh once. It has no effect unless it is
            /// started as a coroutine.
            /// </summary>
            IEnumerator PostRefresh()
            {
	            yield return Wait.For(10);
	            Refresh();
            }
	    }
	    
	    class InterstitialImpl : ICrossPromo
	    {
		    AndroidJavaClass unityPlayer;
		    AndroidJavaObject activity;
            AndroidJavaClass appLovinSdkClass;
            AndroidJavaClass appLovinInterstitialAd;
            AndroidJavaObject sdk;
		    AppLovinAdLoadListener adLoadListener;
			AndroidJavaObject interstitialAd;
            
            bool showOnLoad;
            
            void Init()
            {
            }
		    public void Preload(bool showOnLoad)
		    {
		    	this.showOnLoad = showOnLoad;

		    	Init();
		    }
		    public void Refresh()
		    {
		    }
		    public bool IsLoaded()
		    {
			    return true;
		    }
		    public bool IsVisible()
		    {
			    return false;
		    }
		    public void Show(float x, float y, float width, float height, float rotation)
		    {
		    	Init();
		    }
		    public void Hide()
		    {
		    }
		    
		    void adLoadListener_AdReceived(AndroidJavaObject ad)
		    {
		    }
			
		    void adLoadListener_FailedToReceiveAd(int errorCode)
		    {
		    }
	    }

        /// <summary>
        /// Implements the Java interface named in the base constructor, and Java callbacks reach
        /// the methods whose names match it.
        /// </summary>
        class AppLovinAdLoadListener : AndroidJavaProxy
        {
            private static int lastId;
            private int id;

            public AppLovinAdLoadListener()
                : base("com.applovin.sdk.AppLovinAdLoadListener")
            {
                // Each listener takes a distinct id from a shared counter, so the first gets 1 and
                // the second 2. hashCode hands this id to the Java side.
                id = lastId = lastId + 1;
            }

            public System.Action<AndroidJavaObject> AdReceived;
            public System.Action<int> FailedToReceiveAd;

            public void adReceived(AndroidJavaObject ad) 
            {
            }

            public void failedToReceiveAd(int errorCode) 
            {
                // Forwards the Java error code only when a FailedToReceiveAd handler is attached.
                if (FailedToReceiveAd != null)
                    FailedToReceiveAd(errorCode);
            }

            public int hashCode()
            {
                return id;
            }

            public bool equals(AndroidJavaObject o)
            {
                return false;
            }
                
            
        }
    }
    
    public class MainController : SceneSingleton<MainController>
    {
	    void Start()
	    {
		    
	    }
    }
}
