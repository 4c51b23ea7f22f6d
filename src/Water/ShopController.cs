/*
 * Runs the shop scene. Awake picks the opening tab, and Start fills reward and perk texts from
 * remote variables, wires the three subscription items and hides several shop entries. Update
 * hides bundle buttons once they are bought and watches whether a watch-video button has scrolled
 * on screen. Purchases and rewarded ads go through AppController, IAPManager and popups, and
 * subscription displays are refreshed after each purchase result or when tab index 2 opens. Back
 * or Escape fades out and unloads the Shop scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Five;
using Albeza;

namespace Water
{
	public class ShopController : MonoBehaviour
	{
		/// <summary>
		/// Static, so other code can choose the tab before the shop scene loads; Awake consumes it
		/// once and resets it to 0, so the choice applies only to the next opening.
		/// </summary>
		public static int currentTabIndex;

		/// <summary>
		/// Set once the watch-video button has been seen on screen or pressed, so the icon counter
		/// is added at most once per controller instance.
		/// </summary>
		bool isButtonWatchVideoVisible;

		public RectTransform panelCoins;
		public RectTransform[] buttonWatchVideo;
		public TextMeshProUGUI[] watchVideoRewardText;

		public Button buttonBundle1;
		public Button buttonBundleStarter;
		public Button buttonBundleSuper;
		public Button buttonBundleSnow;

		public TabGroup tabGroup;

		// VIP tab
		[Header("VIP")]
		public TextMeshProUGUI perkRewardCoinsText;
		public TextMeshProUGUI perkRewardHintsText;
		public TextMeshProUGUI perkBonusCoinsText;
		public ShopVIPItem vipWeekly;
		public ShopVIPItem vipMonthly;
		public ShopVIPItem vipYearly;
		public RectTransform panelTrial;
		public RectTransform panelAgreementiOS;
		public TextMeshProUGUI trialText;

		#region Engine Callbacks

		void Awake()
		{
			// When the AlbezaController is ready and subscriptions are off, the requested tab is
			// ignored and tab 0 is used.
			if (AlbezaController.IsReady && !AppController.Instance.IsSubscriptionEnabled)
				ShopController.currentTabIndex = 0;

			// Set in Awake so that TabGroup's Start, which opens activeTab, already sees the
			// chosen index.
			this.tabGroup.activeTab = ShopController.currentTabIndex;
			ShopController.currentTabIndex = 0;
		}

		// Use this for initialization
		void Start()
		{
			PanelFade.Hide();

			if (!AppController.Instance.IsSubscriptionEnabled)
			{
				// With subscriptions off the tab bar is hidden, and the coin panel's top edge is
				// placed 350 units below its anchors to take the freed space.
				this.tabGroup.gameObject.SetActive(false);
				this.panelCoins.offsetMax = new Vector2(0f, -350f);
			}

			for (int i = 0; i < watchVideoRewardText.Length; i++)
			{
				// Placeholder "0" in the localized text gets the remote rewarded-video coin
				// amount, before any multiplier is applied.
				watchVideoRewardText[i].text = Localization.GetText("plus_coins",
                    new System.Collections.Generic.Dictionary<string, string>() { { "0", RemoteVars.Get<int>("ads", "rewarded_video").ToString() } }).ToUpper();
			}

			this.vipWeekly.onClick.AddListener(this.SubscribeWeekly);
			this.vipMonthly.onClick.AddListener(this.SubscribeMonthly);
			this.vipYearly.onClick.AddListener(this.SubscribeYearly);

			this.perkRewardCoinsText.text = RemoteVars.Get<int>("happy_subscription", "daily_coins").ToString();
			this.perkRewardHintsText.text = RemoteVars.Get<int>("happy_subscription", "daily_hints").ToString();
			// The multiplier is shown as a percent bonus: 1.25 gives (1.25 - 1) * 100 = 25, shown
			// as "25%".
			this.perkBonusCoinsText.text = Mathf.RoundToInt((RemoteVars.Get<float>("happy_subscription", "coins_multiplier") - 1f) * 100f) + "%";

			this.panelTrial.gameObject.SetActive(false);

			// Calling Update once here hides already bought bundles and checks button visibility
			// before the first frame is drawn.
			this.Update();

			// These entries are switched off whenever they are found active by name, with no other
			// condition.
			GameObject shopItem = GameObject.Find("Watch Video Item");
            if(shopItem != null)
                shopItem.SetActive(false);

			shopItem = GameObject.Find("IAP Bundle Happy");
			if (shopItem != null)
				shopItem.SetActive(false);

			shopItem = GameObject.Find("IAP Bundle Super");
			if (shopItem != null)
				shopItem.SetActive(false);

			shopItem = GameObject.Find("IAP Bundle Snow");
			if (shopItem != null)
				shopItem.SetActive(false);
		}

		#endregion

		public void Back()
		{
			PanelFade.Show(delegate ()
			{
				PanelFade.Hide();
				SceneManager.UnloadSceneAsync("Shop");
			});
		}

		public void WatchVideo()
		{
			// Pressing the button counts as having seen it, so Update stops checking and the icon
			// counter is not added a second time.
			if (!this.isButtonWatchVideoVisible)
			{
				this.isButtonWatchVideoVisible = true;
				// Watch video push event (sent once per client)
				SecurePrefs.AddLong("tracker_store_video_icon");
			}

			// Watch video push event (sent once per session)
			SecurePrefs.AddLong("tracker_store_video_push");

			Singleton<AppController>.Instance.ShowRewardedAd(delegate ()
			{
				// The remote coin amount is scaled by the coin multiplier and rounded: 50 * 1.5 =
				// 75.
				int reward = Mathf.RoundToInt(RemoteVars.Get<int>("ads", "rewarded_video") * Singleton<AppController>.Instance.CoinMultiplier);
				Singleton<AppController>.Instance.AddCoins(reward, "watch_video");
				// The coin panel is told the pending amount right away, but the coin fly effect
				// starts only when the popup's Ok action runs, from the mouse position at that
				// moment.
				PanelCoins.Instance.valueToBeAdded = reward;

				MNPopup popup = new MNPopup(Localization.GetText("reward"),
                    Localization.GetText("reward_watch_video", new System.Collections.Generic.Dictionary<string, string>() { { "0", reward.ToString() } }));

				popup.AddAction(Localization.GetText("Ok"), delegate ()
				{
					Singleton<CurrencyEffectController>.Instance.SpawnCoins(reward, Input.mousePosition, PanelCoins.Instance);
				});

				popup.Show();

				// Video watching push event (per session)
				SecurePrefs.AddLong("tracker_store_video_watch");
				// Progress is saved after the coins are added, inside this callback, so the reward
				// is stored only when the callback runs.
				Singleton<AlbezaController>.Instance.SaveProgress();
			}, "Shop");
		}

		void Update()
		{
			// Each bundle button is switched off in the first frame its bundle is marked bought;
			// the activeSelf check avoids repeating SetActive every frame.
			if (this.buttonBundle1.gameObject.activeSelf && Singleton<AppController>.Instance.HasBoughtBundle1)
				this.buttonBundle1.gameObject.SetActive(false);

			if (this.buttonBundleStarter.gameObject.activeSelf && Singleton<AppController>.Instance.HasBoughtBundleStarter)
				this.buttonBundleStarter.gameObject.SetActive(false);

			if (this.buttonBundleSuper.gameObject.activeSelf && Singleton<AppController>.Instance.HasBoughtBundleSuper)
				this.buttonBundleSuper.gameObject.SetActive(false);

			if (this.buttonBundleSnow.gameObject.activeSelf && Singleton<AppController>.Instance.HasBoughtBundleSnow)
				this.buttonBundleSnow.gameObject.SetActive(false);

			// Watch video triggers
			// Monitor watch video button
			if (!this.isButtonWatchVideoVisible)
			{
				// One array is reused for every button; GetWorldCorners fills it with the four
				// corners.
				Vector3[] corners = new Vector3[4];
				for (int i = 0; i < this.buttonWatchVideo.Length; i++)
				{
					this.buttonWatchVideo[i].GetWorldCorners(corners);
					float topEdge = Mathf.Max(corners[0].y, corners[1].y, corners[2].y, corners[3].y);
					float bottomEdge = Mathf.Min(corners[0].y, corners[1].y, corners[2].y, corners[3].y);

					// A button counts as visible when its vertical span overlaps 0 to
					// Screen.height: a top of 120 and a bottom of -40 pass, while a bottom of 2000
					// on a 1920-high screen fails.
					if (topEdge >= 0f && bottomEdge <= Screen.height)
					{
						this.isButtonWatchVideoVisible = true;
						// Watch video push event (sent once per client)
						SecurePrefs.AddLong("tracker_store_video_icon");
						break;
					}
				}
			}

			if (Input.GetKeyUp(KeyCode.Escape))
				this.Back();
		}

		#region VIP

		public void Subscribe(string id)
		{
            //LOG
            Debug.LogError("ShopController=" + id);
			// The subscription display is refreshed on every purchase result, failed ones
			// included; the thank-you popup appears only on Success.
			IAPManager.Instance.Purchase(id, delegate (IAPManager.PurchaseResult result)
			{
				this.UpdateSubcriptionUI();

				if (result == IAPManager.PurchaseResult.Success)
				{
					MNPopup popup = new MNPopup(Localization.GetText("vip"), Localization.GetText("thank_you_iap"));

					popup.AddAction(Localization.GetText("ok"), delegate ()
					{

					});

					popup.Show();
				}
			});
		}

		public void SubscribeWeekly()
		{
			this.Subscribe(AppController.IapId("subscription.happy.weekly"));
		}

		public void SubscribeMonthly()
		{
			this.Subscribe(AppController.IapId("subscription.happy.monthly"));
		}

		public void SubscribeYearly()
		{
			this.Subscribe(AppController.IapId("subscription.happy.yearly"));
		}

		private void UpdateSubcriptionUI()
		{
			// All three items are first reset to show their price, then the current subscription,
			// if any, is switched to its remaining-time display.
			this.vipWeekly.MarkUnsubscribed(IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.weekly")));
			this.vipMonthly.MarkUnsubscribed(IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.monthly")));
			this.vipYearly.MarkUnsubscribed(IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.yearly")));

			// 864000000000 is the number of ticks in a day, and integer division drops the
			// remainder, so 2.9 days of remaining time shows as "2 Days".
			long duration = Singleton<AppController>.Instance.SubscriptionRemainingTime.Ticks / 864000000000L;
			string durationText = duration + " Days";

			// SubscriptionId is compared with each product id in turn; an id matching none leaves
			// all three items showing their price.
			if (Singleton<AppController>.Instance.SubscriptionId == AppController.IapId("subscription.happy.weekly"))
				this.vipWeekly.MarkSubscribed(durationText);

			if (Singleton<AppController>.Instance.SubscriptionId == AppController.IapId("subscription.happy.monthly"))
				this.vipMonthly.MarkSubscribed(durationText);

			if (Singleton<AppController>.Instance.SubscriptionId == AppController.IapId("subscription.happy.yearly"))
				this.vipYearly.MarkSubscribed(durationText);

			// The trial text embeds the weekly product's price as placeholder "0".
			this.trialText.text = Localization.GetText("vip_trial_text",
                new System.Collections.Generic.Dictionary<string, string>() { { "0",
                    IAPManager.Instance.GetProductCompletePrice(AppController.IapId("subscription.happy.weekly")) } });
		}

		public void OnTabChanged(int index)
		{
			// Opening tab index 2 asks the AppController to refresh the subscription state before
			// the items are redrawn.
			if (index == 2)
			{
				Singleton<AppController>.Instance.UpdateSubscription(false);
				this.UpdateSubcriptionUI();
			}
		}

		public void OpenTOS()
		{
			Debug.LogError("OpenTOS");
		}

		public void OpenPrivacyPolicy()
		{
			Debug.LogError("OpenPrivacyPolicy");
		}

		#endregion
	}
}
