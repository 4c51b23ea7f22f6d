/*
 * Runs the subscription rewards screen as a scene singleton. Start animates the content, shows the
 * icon for the active plan, fills the daily reward and renewal texts, and unloads the scene at
 * once if the player is not subscribing. Update shows a Claim label each frame for any reward with
 * a balance, and otherwise a countdown to the next redemption. ClaimCoins and ClaimHints redeem
 * through AppController and either fly the items to their counters or show a not-ready popup, and
 * resuming the app re-runs Start.
 */
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;
using Five;
using Albeza;

namespace Water
{
	public class SubscriptionController : Five.SceneSingleton<SubscriptionController>
	{
		public RectTransform content;

		public RectTransform panelWeeklyIcon;
		public RectTransform panelMonthlyIcon;
		public RectTransform panelAnnualIcon;

		public TextMeshProUGUI renewalText;

		public TextMeshProUGUI rewardCoinsText;
		public TextMeshProUGUI rewardHintsText;
		public TextMeshProUGUI rewardBonusCoinsText;

		public TextMeshProUGUI claimCoinsText;
		public Image claimCoinsIcon;

		public TextMeshProUGUI claimHintsText;
		public Image claimHintsIcon;

		public TextMeshProUGUI textRenewalDuration;

		#region Engine Callbacks

		// Use this for initialization
		void Start()
		{
			this.content.transform.DOPunchScale(Vector3.one * 0.15f, .2f, 10, 1).SetEase(Ease.OutBack);

			this.panelWeeklyIcon.gameObject.SetActive(false);
			this.panelMonthlyIcon.gameObject.SetActive(false);
			this.panelAnnualIcon.gameObject.SetActive(false);

			this.claimCoinsIcon.gameObject.SetActive(false);
			this.claimHintsIcon.gameObject.SetActive(false);

			this.rewardCoinsText.text = RemoteVars.Get<int>("happy_subscription", "daily_coins").ToString();
			this.rewardHintsText.text = RemoteVars.Get<int>("happy_subscription", "daily_hints").ToString();
			this.rewardBonusCoinsText.text = Mathf.RoundToInt((RemoteVars.Get<float>("happy_subscription", "coins_multiplier") - 1f) * 100f) + "%";

			// Plans are matched by substring in the subscription id, and each check is made on its
			// own.
			if (AppController.Instance.SubscriptionId.Contains("weekly"))
				this.panelWeeklyIcon.gameObject.SetActive(true);

			if (AppController.Instance.SubscriptionId.Contains("monthly"))
				this.panelMonthlyIcon.gameObject.SetActive(true);

			if (AppController.Instance.SubscriptionId.Contains("yearly"))
				this.panelAnnualIcon.gameObject.SetActive(true);

			// Update rewards
			int coinBalance = AppController.Instance.GetUnredeemedSubscriptionRewardCoins();
			// Days owed are the unredeemed balance divided by the daily amount, rounded down: 300
			// coins at 100 a day gives 3, shown as "100x3". A single day or less adds nothing.
			int dailiesOwed = coinBalance / RemoteVars.Get<int>("happy_subscription", "daily_coins");
			if (dailiesOwed > 1)
			{
				this.rewardCoinsText.text += "x" + dailiesOwed;
			}

			int hintsBalance = AppController.Instance.GetUnredeemedSubscriptionRewardHints();
			dailiesOwed = hintsBalance / RemoteVars.Get<int>("happy_subscription", "daily_hints");
			if (dailiesOwed > 1)
			{
				this.rewardHintsText.text += "x" + dailiesOwed;
			}

			// The renewal day count is shown only once IAPManager is initialized; until then a
			// loading text is shown.
			if (IAPManager.Instance.IsInitialized)
			{
				// Whole days, rounded down by integer division over the ticks in a day.
				long duration = Singleton<AppController>.Instance.SubscriptionRemainingTime.Ticks / 864000000000L;
				this.renewalText.text = Localization.GetText("vip_renewal",
                    new System.Collections.Generic.Dictionary<string, string>() { { "0", duration.ToString() } }).ToUpper();
			}
			else
			{
				this.renewalText.text = Localization.GetText("vip_loading").ToUpper();
			}

			// Without an active subscription the scene unloads itself as soon as Start finishes
			// setting it up.
			if (!AppController.Instance.IsSubscribing)
				this.Skip();
		}

		public void Skip()
		{
			UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Subscription");
		}

		public void ClaimCoins()
		{
			// Redeeming returns the amount granted; 0 means nothing is due yet, and a popup says
			// so instead.
			int coins = AppController.Instance.RedeemSubscriptionRewardCoins();

			if (coins > 0)
			{
				Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, this.claimCoinsText.transform.position, PanelCoins.Instance);
			}
			else
			{
				MNPopup popup = new MNPopup(Localization.GetText("vip"), Localization.GetText("vip_not_ready"));

				popup.AddAction(Localization.GetText("ok"), delegate ()
				{

				});

				popup.Show();
			}
		}

		public void ClaimHints()
		{
			int hints = AppController.Instance.RedeemSubscriptionRewardHints();

			if (hints > 0)
			{
				Singleton<CurrencyEffectController>.Instance.SpawnHints(hints, this.claimHintsText.transform.position, PanelHints.Instance);
			}
			else
			{
				MNPopup popup = new MNPopup(Localization.GetText("vip"), Localization.GetText("vip_not_ready"));

				popup.AddAction(Localization.GetText("ok"), delegate ()
				{

				});

				popup.Show();
			}
		}

		#endregion

		void Update()
		{
			int coinBalance = AppController.Instance.GetUnredeemedSubscriptionRewardCoins();
			int hintsBalance = AppController.Instance.GetUnredeemedSubscriptionRewardHints();

			string duration = string.Empty;
			// The countdown is built only when at least one balance is empty, because only an
			// empty side displays it.
			if (coinBalance == 0 || hintsBalance == 0)
			{
				StringBuilder builder = new StringBuilder();

				// Remaining time is cut to whole seconds and clamped at 0, so an overdue
				// redemption shows 00:00:00.
				long seconds = System.Convert.ToInt64(Mathf.Max(0, AppController.Instance.SubscriptionNextRedeemDuration.Ticks / System.TimeSpan.TicksPerSecond));

				// 3725 seconds gives h = 1, m = 2, s = 5, shown as "01:02:05"; hours are not
				// wrapped, so 100 hours shows as "100:00:00".
				long h = seconds / 3600;
				long m = (seconds % 3600) / 60;
				long s = seconds % 60;

				if (h < 10)
					builder.Append("0");
				builder.Append(h);

				builder.Append(":");

				if (m < 10)
					builder.Append("0");
				builder.Append(m);

				builder.Append(":");

				if (s < 10)
					builder.Append("0");
				builder.Append(s);

				duration = builder.ToString();
			}

			if (coinBalance > 0)
			{
				this.claimCoinsText.text = Localization.GetText("claim").ToUpper();
				this.claimCoinsIcon.gameObject.SetActive(true);
			}
			else
			{
				this.claimCoinsText.text = duration;
				this.claimCoinsIcon.gameObject.SetActive(false);
			}

			if (hintsBalance > 0)
			{
				this.claimHintsText.text = Localization.GetText("claim").ToUpper();
				this.claimHintsIcon.gameObject.SetActive(true);
			}
			else
			{
				this.claimHintsText.text = duration;
				this.claimHintsIcon.gameObject.SetActive(false);
			}

			if (Input.GetKeyUp(KeyCode.Escape))
				this.Skip();
		}

		void OnApplicationPause(bool pause)
		{
			if(!pause)
			{
				// Start runs again on resume so the texts reflect time spent paused; this also
				// replays the punch animation and may unload the scene.
				Start();
			}
		}
	}
}
