/*
 * Runs the screen for a daily event level, from play through the result panel to the next level.
 * Initialize picks the level's reward. Update keeps the hint button and countdown current while
 * the level is played. OnCompleted starts ResultCoroutine, which records progress and a timestamp
 * on the event named by eventId, animates the result panel and pays the reward through
 * ClaimReward. That timestamp locks the next level for a day unless a rewarded ad is watched in
 * NextLevel. The static retry counter lives across scene reloads and decides whether the tutorial
 * hand appears on the hint button.
 */
using DG.Tweening;
using Five;
using Five.Module.Launcher;
using Albeza;
using System;
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water.Flows.Views
{
	public class ValentineFlowView : BaseFlowView
	{
		/// <summary>
		/// Static, so the user properties are pushed to the tracker at most once per run of the
		/// app, on the first completion after Tracker is ready.
		/// </summary>
		private static bool isUserPropertiesInitialized;

		[Header("UI")]
		public TextMeshProUGUI levelText;

		public TextMeshProUGUI hintQuantityText;

		/// <summary>
		/// Starts at -1 so the first Update rewrites the label for any hint count of zero or more;
		/// after that the text changes only when the count changes.
		/// </summary>
		private long lastHints = -1L;

		[Header("Panel Game")]
		public RectTransform panelGame;

		public Button buttonHint;

		public RectTransform buttonHintInventory;

		public RectTransform buttonHintBuy;

		public RectTransform buttonHintVideo;

		public TextMeshProUGUI buttonHintPriceText;

		public ButtonWatchAds buttonHintWatchAds;

		public RectTransform panelTimer;

		public TextMeshProUGUI panelTimerText;

		public RectTransform tutorialHandHint;

		[Header("Panel Result")]
		public RectTransform panelResult;

		public TextMeshProUGUI resultTitleText;

		public TextMeshProUGUI resultLevelText;

		public CanvasGroup ribbonCompleted;

		public GameObject confetti;

		public GameObject confettiReward;

		/// <summary>
		/// Static so it survives the Game scene being reloaded; Retry increments it and
		/// ForceNextLevel clears it.
		/// </summary>
		public static int retryCount;

		public RectTransform panelRewardTitle;

		public RectTransform panelReward;

		public RectTransform rewardCoin;

		public RectTransform rewardHint;

		public TextMeshProUGUI rewardText;

		public RectTransform  rewardGrandPrize;

		public RectTransform panelNextLevel;

		public TextMeshProUGUI panelNextLevelTimerText;

		public RectTransform buttonNextLevel;

		public RectTransform buttonOk;

		public RectTransform tapToClose;

		public RectTransform tapToCloseOverlay;

		public RectTransform[] animatedTransforms;

		/// <summary>
		/// Seconds without a press while no hint or tutorial hand is showing; Update uses it to
		/// wiggle the hint button.
		/// </summary>
		private float playerIdleDuration;

		[Header("Sounds")]
		public AudioClip soundComplete;

		/// <summary>
		/// 0 pays coins, 1 pays hints and 2 unlocks the cupid cosmetic set, as read by ClaimReward
		/// and ResultCoroutine.
		/// </summary>
		private int rewardType;

		private int reward;

		/// <summary>
		/// Key passed to Events.GetEvent for the event's level progress, timestamp and target
		/// level.
		/// </summary>
		public string eventId;

		public static void ResetRetryCounter()
		{
			ValentineFlowView.retryCount = 0;
		}

		/// <summary>
		/// Resets the panels and labels, then chooses the reward for the level about to be played
		/// so ResultCoroutine and ClaimReward can read it later.
		/// </summary>
		public override void Initialize()
		{
			this.panelGame.gameObject.SetActive(true);
			this.panelResult.gameObject.SetActive(false);
			string levelTitle = Localization.GetText("level_title", new System.Collections.Generic.Dictionary<string, string>
			{
				{
					"0",
					SceneSingleton<GameController>.Instance.CurrentLevel.ToString()
				}
			});
			this.resultLevelText.text = levelTitle;
			this.levelText.text = levelTitle;
			// The hand appears only from the third attempt onward (retryCount of 2 or more), when
			// the hint is not auto-shown on retry, and only up to the level limit in the remote
			// "hint"/"hand" value.
			this.tutorialHandHint.gameObject.SetActive(ValentineFlowView.retryCount >= 2 && !GameController.showHintOnRetry && !(SceneSingleton<GameController>.Instance.CurrentLevel > RemoteVars.Get<int>("hint", "hand")));
			this.buttonHint.gameObject.SetActive(true);
			this.UpdateButtonHint();
			this.rewardType = 0;
			this.reward = 0;
			long currentLevel = SceneSingleton<GameController>.Instance.CurrentLevel;
			// Levels 1 to 13 pay 25 coins and level 14 pays the grand prize. Any other level keeps
			// rewardType 0 with a reward of 0, so it shows and adds zero coins.
			if (currentLevel >= 1L && currentLevel <= 14L)
			{
				// Level numbers are shifted down by one, so case 13 is level 14.
				switch ((int)(currentLevel - 1L))
				{
				case 0:
					this.reward = 25;
					break;
				case 1:
					this.reward = 25;
					break;
				case 2:
					this.reward = 25;
					break;
				case 3:
					this.reward = 25;
					break;
				case 4:
					this.reward = 25;
					break;
				case 5:
					this.reward = 25;
					break;
				case 6:
					this.reward = 25;
					break;
				case 7:
					this.reward = 25;
					break;
				case 8:
					this.reward = 25;
					break;
				case 9:
					this.reward = 25;
					break;
				case 10:
					this.reward = 25;
					break;
				case 11:
					this.reward = 25;
					break;
				case 12:
					this.reward = 25;
					break;
				case 13:
					this.rewardType = 2;
					break;
				}
			}
		}

		/// <summary>
		/// Stops all per-frame work once the level is completed, so the result coroutine owns the
		/// screen from then on.
		/// </summary>
		private void Update()
		{
			if (SceneSingleton<GameController>.Instance.IsCompleted)
			{
				return;
			}
			if (Input.GetMouseButton(0))
			{
				this.playerIdleDuration = 0f;
				// A press cancels any wiggle that is running and restarts the idle count.
				this.buttonHint.transform.DOKill(false);
			}
			long hints = Singleton<AppController>.Instance.Hints;
			if (this.lastHints != hints)
			{
				this.hintQuantityText.text = hints.ToString();
				this.lastHints = hints;
			}
			this.UpdateButtonHint();
			// The countdown shows only while the simulation is still running and time left has
			// fallen to SimulationMinResetDuration or below; it shows whole seconds rounded up, so
			// 2.1 s shows as 3.
			if (SceneSingleton<GameController>.Instance.TimeRemaining <= SceneSingleton<GameController>.Instance.SimulationMinResetDuration && SceneSingleton<LevelController>.Instance.IsSimulated && !SceneSingleton<LevelController>.Instance.IsFinished)
			{
				this.panelTimer.gameObject.SetActive(true);
				this.panelTimerText.text = Mathf.CeilToInt(SceneSingleton<GameController>.Instance.TimeRemaining).ToString();
			}
			else
			{
				this.panelTimer.gameObject.SetActive(false);
			}
			if (!SceneSingleton<DrawController>.Instance.IsHintShown && !SceneSingleton<GameController>.Instance.IsCompleted && !this.tutorialHandHint.gameObject.activeSelf)
			{
				this.playerIdleDuration += Time.deltaTime;
				// After 10 idle seconds the button gets a left-then-right punch of 0.2 s. Taking
				// off 3 s instead of resetting to 0 repeats the wiggle about every 3 s while the
				// player stays idle.
				if (this.playerIdleDuration > 10f)
				{
					Transform target = this.buttonHint.transform;
					if (!DOTween.IsTweening(target, false))
					{
						Sequence sequence = DOTween.Sequence();
						sequence.Append(target.DOPunchRotation(Vector3.forward * -10f, 0.1f, 10, 1f));
						sequence.Append(target.DOPunchRotation(Vector3.forward * 10f, 0.1f, 10, 1f));
						sequence.Play<Sequence>();
						this.playerIdleDuration -= 3f;
					}
				}
			}
		}

		/// <summary>
		/// Shows exactly one of the three hint button faces: inventory when hints are owned, coin
		/// purchase when none are owned and remote hint mode is 0, otherwise the video face. It
		/// also keeps the tutorial hand over the button.
		/// </summary>
		private void UpdateButtonHint()
		{
			if (this.buttonHint.gameObject.activeSelf)
			{
				bool hasHints = Singleton<AppController>.Instance.Hints > 0L;
				this.buttonHintInventory.gameObject.SetActive(hasHints);
				bool buyWithCoins = RemoteVars.Get<int>("hint", "mode") == 0 && !hasHints;
				this.buttonHintBuy.gameObject.SetActive(buyWithCoins);
				this.buttonHintVideo.gameObject.SetActive(!buyWithCoins && !hasHints);
				this.buttonHintWatchAds.forceEnabled = hasHints;
				if (this.tutorialHandHint.gameObject.activeSelf)
				{
					this.tutorialHandHint.transform.position = this.buttonHint.transform.position;
				}
			}
		}

		public override void OnCompleted()
		{
			base.StartCoroutine(this.ResultCoroutine());
		}

		/// <summary>
		/// Shows the OK button on the event's final level (target value reached). Otherwise it
		/// shows the countdown panel while less than a day has passed since the stored timestamp,
		/// or the next-level button after that. Because ResultCoroutine stamps the current time
		/// just before calling this, a level below the target normally lands on the countdown
		/// panel.
		/// </summary>
		private RectTransform DetermineResultButtons()
		{
			int secondsPerDay = 86400;
			// Both terms are whole seconds, since ticks divided by TicksPerSecond matches the unit
			// ResultCoroutine stores.
			long elapsed = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - Events.GetEvent(this.eventId).GetProgressLong("timestamp");
			EventItem eventItem = Events.GetEvent(this.eventId);
			RectTransform result;
			if (SceneSingleton<GameController>.Instance.CurrentLevel >= eventItem.targetValue)
			{
				this.buttonOk.gameObject.SetActive(true);
				this.buttonNextLevel.gameObject.SetActive(false);
				result = this.buttonOk;
			}
			else
			{
				this.buttonOk.gameObject.SetActive(false);
				if (elapsed < secondsPerDay)
				{
					this.panelNextLevel.gameObject.SetActive(true);
					this.buttonNextLevel.gameObject.SetActive(false);
					result = this.panelNextLevel;
				}
				else
				{
					this.panelNextLevel.gameObject.SetActive(false);
					this.buttonNextLevel.gameObject.SetActive(true);
					result = this.buttonNextLevel;
				}
			}
			return result;
		}

		/// <summary>
		/// Input stays disabled from completion until the reward panel finishes scaling in.
		/// Progress and the timestamp are written before any waits, so they are recorded even if
		/// the screen is left during the animation.
		/// </summary>
		private IEnumerator ResultCoroutine()
		{
			Singleton<AlbezaController>.Instance.DisableInput();
			if (!ValentineFlowView.isUserPropertiesInitialized && Tracker.IsReady)
			{
				Singleton<Tracker>.Instance.UpdateUserProperties();
				ValentineFlowView.isUserPropertiesInitialized = true;
				if (SwrveLauncher.IsSDKInitialized)
				{
					SwrveComponent.Instance.SDK.SendQueuedEvents();
				}
			}
			long currentLevel = SceneSingleton<GameController>.Instance.CurrentLevel;
			EventItem e = Events.GetEvent(this.eventId);
			e.IncrementProgress("level", 1f, true);
			e.SetProgressLong("timestamp", DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond, false);
			Singleton<AlbezaController>.Instance.DisableInput();
			yield return Wait.For(2f);
			// Both flags are set from the fade callback: the capture flag only after the thumbnail
			// is saved, or at once when the level has no thumbnail prefix. The panels swap only
			// after both are done.
			bool isPanelFadeDone = false;
			bool isCaptureDone = false;
			PanelFade.Show(delegate
			{
				isPanelFadeDone = true;
				SceneSingleton<DrawController>.Instance.ClearHints();
				if (!string.IsNullOrEmpty(SceneSingleton<LevelController>.Instance.ThumbnailPrefix))
				{
					ThumbnailCapturer.Instance.Capture(delegate(Texture2D texture)
					{
						Singleton<AppController>.Instance.SaveLevelPreview(currentLevel, texture, SceneSingleton<LevelController>.Instance.ThumbnailPrefix);
						isCaptureDone = true;
					});
				}
				else
				{
					isCaptureDone = true;
				}
			});
			while (!isPanelFadeDone || !isCaptureDone)
			{
				yield return null;
			}
			PanelFade.Hide(null);
			this.panelGame.gameObject.SetActive(false);
			this.panelResult.gameObject.SetActive(true);
			Singleton<AppController>.Instance.ClearSpawnedObjects();
			SceneSingleton<DrawController>.Instance.ClearLines();
			SceneSingleton<LevelController>.Instance.gameObject.SetActive(false);
			RectTransform resultButtons = this.DetermineResultButtons();
			// Every animated element starts at scale zero so the OutBack tweens below can pop it
			// in one after another.
			resultButtons.transform.localScale = Vector3.zero;
			this.panelRewardTitle.localScale = Vector3.zero;
			this.panelReward.localScale = Vector3.zero;
			this.tapToClose.localScale = Vector3.zero;
			this.rewardCoin.gameObject.SetActive(this.rewardType == 0);
			this.rewardHint.gameObject.SetActive(this.rewardType == 1);
			this.rewardGrandPrize.gameObject.SetActive(this.rewardType == 2);
			this.rewardText.gameObject.SetActive(this.rewardType != 2);
			this.rewardText.text = this.reward.ToString();
			for (int i = 0; i < this.animatedTransforms.Length; i++)
			{
				this.animatedTransforms[i].transform.localScale = Vector3.zero;
			}
			this.ribbonCompleted.alpha = 0f;
			yield return Wait.For(0.3f);
			float scale = this.ribbonCompleted.transform.localScale.x;
			// The ribbon starts at three times its own scale and shrinks back to the scale read
			// just above, firing the confetti and a haptic pulse as it lands.
			this.ribbonCompleted.transform.localScale = Vector2.one * 3f;
			this.ribbonCompleted.transform.DOScale(scale, 0.3f).SetEase(Ease.InQuad).OnComplete(delegate
			{
				this.confetti.SetActive(true);
				Singleton<AlbezaController>.Instance.TriggerTaptic(2f);
			});
			this.ribbonCompleted.DOFade(1f, 0.2f);
			yield return Wait.For(0.1f);
			Singleton<AudioManager>.Instance.Play(this.soundComplete);
			yield return Wait.For(0.9f);
			this.panelRewardTitle.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
			yield return Wait.For(0.1f);
			// The reward is paid and input comes back only when the reward panel has finished
			// appearing.
			this.panelReward.DOScale(1f, 0.3f).SetEase(Ease.OutBack).OnComplete(delegate
			{
				this.ClaimReward();
				Singleton<AlbezaController>.Instance.EnableInput();
			});
			yield return Wait.For(0.5f);
			resultButtons.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
			// Started even when the OK button is chosen; the timer loop simply ends at once if the
			// countdown panel is inactive.
			this.StartCoroutine(this.NextLevelTimerCoroutine());
			// Tap-to-close appears only when the player is not on the final level, which instead
			// gets the OK button.
			if (!this.buttonOk.gameObject.activeSelf)
			{
				yield return Wait.For(1.5f);
				this.tapToClose.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
				this.tapToCloseOverlay.gameObject.SetActive(true);
			}
			yield return Wait.For(0.1f);
			// Only active elements are popped in, 0.1 s apart, so inactive ones add no delay.
			for (int i = 0; i < this.animatedTransforms.Length; i++)
			{
				if (this.animatedTransforms[i].gameObject.activeSelf)
				{
					this.animatedTransforms[i].DOScale(1f, 0.3f).SetEase(Ease.OutBack);
					yield return Wait.For(0.1f);
				}
			}
		}

		/// <summary>
		/// Refreshes the HH:MM:SS text every frame while the countdown panel is visible. When a day
		/// has passed it swaps in the next-level button, which hides the panel and ends the loop on
		/// the next check.
		/// </summary>
		private IEnumerator NextLevelTimerCoroutine()
		{
			EventItem eventItem = Events.GetEvent(this.eventId);
			int secondsPerDay = 86400;
			while (this.panelNextLevel.gameObject.activeInHierarchy)
			{
				long elapsed = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - eventItem.GetProgressLong("timestamp");
				if (elapsed >= secondsPerDay)
				{
					this.panelNextLevel.gameObject.SetActive(false);
					this.buttonNextLevel.gameObject.SetActive(true);
				}
				StringBuilder stringBuilder = new StringBuilder();
				// Clamped at zero so a late frame never shows a negative time. For example, 3725
				// seconds left gives 1 h, 2 min, 5 s and shows as 01:02:05; the largest value,
				// 86400, shows as 24:00:00.
				long timeLeft = Convert.ToInt64(Mathf.Max(0f, (float)(secondsPerDay - elapsed)));
				long hours = timeLeft / 3600L;
				long minutes = (timeLeft % 3600L) / 60L;
				long seconds = timeLeft % 60L;
				if (hours < 10L)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(hours);
				stringBuilder.Append(":");
				if (minutes < 10L)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(minutes);
				stringBuilder.Append(":");
				if (seconds < 10L)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(seconds);
				this.panelNextLevelTimerText.text = stringBuilder.ToString();
				yield return null;
			}
		}

		/// <summary>
		/// Order of payment is an owned hint first, then coins when remote hint mode is 0,
		/// otherwise a rewarded ad. The "already shown" popup is skipped when remote skip mode is
		/// 2, and a level without metadata gets an error popup instead.
		/// </summary>
		public void ShowHint()
		{
			if (SceneSingleton<DrawController>.Instance.IsHintShown && RemoteVars.Get<int>("skip", "mode") != 2)
			{
				MNPopup popup = new MNPopup(Localization.GetText("hint", null), Localization.GetText("no_hint", null));
				popup.AddAction(Localization.GetText("ok", null), delegate()
				{
				});
				popup.Show();
			}
			else
			{
				if (SceneSingleton<LevelController>.Instance.Metadata != null)
				{
					if (Singleton<AppController>.Instance.Hints > 0L)
					{
						Singleton<AppController>.Instance.AddHints(-1L, SceneSingleton<GameController>.Instance.CurrentGameClass);
						this.ShowHintInternal(0);
					}
					else
					{
						if (RemoteVars.Get<int>("hint", "mode") == 0)
						{
							int price = RemoteVars.Get<int>("hint", "price");
							if (Singleton<AppController>.Instance.Coins >= price)
							{
								Singleton<AppController>.Instance.AddCoins(-(long)price, "hint");
								this.ShowHintInternal(price);
							}
							else
							{
								// Not enough coins opens the shop and shows no hint.
								Singleton<AppController>.Instance.OpenShop();
							}
						}
						else
						{
							// Counts ad requests here and completed views in the callback, so the
							// two counters can be compared.
							SecurePrefs.AddLong("tracker_hint_push", 1L);
							Singleton<AppController>.Instance.ShowRewardedAd(delegate
							{
								this.ShowHintInternal(0);
								SecurePrefs.AddLong("tracker_hint_watch", 1L);
							}, "game");
						}
					}
				}
				else
				{
					MNPopup popup = new MNPopup(Localization.GetText("error", null), Localization.GetText("unknown_error", null));
					popup.AddAction(Localization.GetText("ok", null), delegate()
					{
					});
					popup.Show();
				}
			}
		}

		/// <summary>
		/// The price is passed only to the tracker event; coins or hints have already been taken by
		/// ShowHint.
		/// </summary>
		private void ShowHintInternal(int price)
		{
			this.LogHintEvent(price);
			SceneSingleton<DrawController>.Instance.Hint();
			this.tutorialHandHint.gameObject.SetActive(false);
		}

		private void LogHintEvent(int price)
		{
			Singleton<Tracker>.Instance.Log("player.useHint", new System.Collections.Generic.Dictionary<string, object>[]
			{
				Tracker.PayloadBasic(),
				AppController.PayloadHint(price)
			});
		}

		/// <summary>
		/// Pays the reward chosen in Initialize, then saves progress so the payout is stored.
		/// </summary>
		private void ClaimReward()
		{
			switch (this.rewardType)
			{
			case 0:
				Singleton<AppController>.Instance.AddCoins(this.reward, this.eventId);
				Singleton<CurrencyEffectController>.Instance.SpawnCoins(this.reward, this.panelReward.transform.position, PanelCoins.Instance);
				break;
			case 1:
				Singleton<AppController>.Instance.AddHints(this.reward, this.eventId);
				Singleton<CurrencyEffectController>.Instance.SpawnHints(this.reward, this.panelReward.transform.position, PanelHints.Instance);
				break;
			case 2:
				// Each cupid item is unlocked and also equipped right away.
				Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-cupid");
				Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-cupid");

				Cosmetics.UnlockItem(Cosmetics.Type.Water, "water-cupid");
				Cosmetics.UseItem(Cosmetics.Type.Water, "water-cupid");

				Cosmetics.UnlockItem(Cosmetics.Type.Pencil, "pencil-cupid");
				Cosmetics.UseItem(Cosmetics.Type.Pencil, "pencil-cupid");
				break;
			}
			Singleton<AlbezaController>.Instance.SaveProgress();
		}

		/// <summary>
		/// On the event's final level this goes home. Otherwise it shows an interstitial and,
		/// behind the fade, reloads the Game scene additively with the next level number. Input is
		/// re-enabled inside that fade callback.
		/// </summary>
		private void ForceNextLevel()
		{
			Singleton<AlbezaController>.Instance.DisableInput();
			ValentineFlowView.ResetRetryCounter();
			if (SceneSingleton<GameController>.Instance.CurrentLevel >= Events.GetEvent(this.eventId).targetValue)
			{
				this.Home();
			}
			else
			{
				Singleton<AppController>.Instance.ShowInterstitialAd();
				PanelFade.Show(delegate
				{
					Singleton<AlbezaController>.Instance.EnableInput();
					Singleton<AppController>.Instance.ClearSpawnedObjects();
					GameController.showHintOnRetry = false;
					SceneManager.UnloadSceneAsync("Game");
					GameController.SetGameInfo(SceneSingleton<GameController>.Instance.CurrentGameClass, SceneSingleton<GameController>.Instance.CurrentLevel + 1L);
					SceneManager.LoadScene("Game", LoadSceneMode.Additive);
				});
			}
		}

		/// <summary>
		/// Within a day of the last completion the next level costs a rewarded ad. Its callback
		/// sets the timestamp to 0, so any later elapsed check sees more than a day has passed.
		/// </summary>
		public void NextLevel()
		{
			EventItem eventItem = Events.GetEvent(this.eventId);
			int secondsPerDay = 86400;
			long elapsed = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - eventItem.GetProgressLong("timestamp");
			if (elapsed < secondsPerDay)
			{
				Singleton<AppController>.Instance.ShowRewardedAd(delegate
				{
					eventItem.SetProgressLong("timestamp", 0L, false);
					this.ForceNextLevel();
				}, "valentine2019");
			}
			else
			{
				this.ForceNextLevel();
			}
		}

		public void Shop()
		{
			Singleton<AppController>.Instance.OpenShop();
		}

		/// <summary>
		/// Counts attempts before the base retry so Initialize sees the new count when the level
		/// reloads.
		/// </summary>
		public override void Retry()
		{
			ValentineFlowView.retryCount++;
			base.Retry();
		}
	}
}
