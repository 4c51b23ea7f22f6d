/*
 * Drives the game and result screens for one event level. Initialize shows the game panel, sets
 * the level title, decides whether the tutorial hand appears and picks a per-level reward. Update
 * keeps the hint button, hint count, countdown and idle nudge current each frame. OnCompleted runs
 * ResultCoroutine, which counts event progress, fades out to capture a thumbnail, swaps to the
 * result panel and animates it in stages. ShowHint pays with an owned hint, coins or a rewarded
 * ad, and NextLevelCoroutine pays the reward, then returns home at the event target or reloads the
 * Game scene with the next level.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Five;
using Five.Module.Launcher;
using Albeza;

namespace Water.Flows.Views
{
	public class WinterFlowView : BaseFlowView
	{
		/// <summary>
		/// Set on the first completion where the tracker is ready, so user properties are pushed at
		/// most once per run.
		/// </summary>
		private static bool isUserPropertiesInitialized;
		/// <summary>
		/// Static, so it keeps its value across Game scene reloads; Retry and the flow's failure
		/// path raise it, and NextLevelCoroutine resets it.
		/// </summary>
		public static int retryCount;

		[Header("UI")]
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI hintQuantityText;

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
		public RectTransform panelRewardTitle;
		public RectTransform panelReward;
		public RectTransform rewardCoin;
		public RectTransform rewardHint;
		public TextMeshProUGUI rewardText;
		public RectTransform buttonNextLevel;
		public RectTransform buttonOk;
		public RectTransform[] animatedTransforms;

		[Header("Sounds")]
		public AudioClip soundComplete;
		public string eventId;

		public static void ResetRetryCounter() {
			WinterFlowView.retryCount = 0;
		}
		
		public override void Initialize()
		{
			panelGame.gameObject.SetActive(true);
			panelResult.gameObject.SetActive(false);

			levelText.text = resultLevelText.text = Localization.GetText("level_title", new Dictionary<string, string>() {{ "0", GameController.Instance.CurrentLevel.ToString() }});
			// The hand needs at least two retries, showHintOnRetry off, and a level no higher than
			// the remote "hand" threshold; e.g. threshold 5, level 3, retryCount 2 shows it.
			tutorialHandHint.gameObject.SetActive(WinterFlowView.retryCount >= 2 && !GameController.showHintOnRetry && !(GameController.Instance.CurrentLevel > RemoteVars.Get<int>("hint", "hand")));

			// Button Hint
			buttonHint.gameObject.SetActive(true);
			// Called here so the right hint sub-button is visible before the first Update.
			UpdateButtonHint();

			// rewardType 0 pays coins and 1 pays hints, as ResultCoroutine and NextLevelCoroutine
			// read it; e.g. level 3 gives 2 hints, level 4 gives 30 coins, and levels outside 1–10
			// keep a reward of 0.
			rewardType = 0;
			reward = 0;
			switch (GameController.Instance.CurrentLevel) {
				case 1: rewardType = 1; reward = 1; break;
				case 2: reward = 20; break;
				case 3: rewardType = 1; reward = 2; break;
				case 4: reward = 30; break;
				case 5: rewardType = 1; reward = 3; break;
				case 6: reward = 40; break;
				case 7: reward = 40; break;
				case 8: reward = 40; break;
				case 9: reward = 40; break;
				case 10: reward = 40; break;
			}
		}

		private float playerIdleDuration = 0;
		private int rewardType;
		private int reward;

		/// <summary>
		/// Starts at -1 so the first Update sees a change and writes the count text.
		/// </summary>
		private long lastHints = -1;
		private void Update() {
			// Once the level is complete, ResultCoroutine owns the screen and no per-frame UI
			// runs.
			if (GameController.Instance.IsCompleted) return;

			// Any held mouse button or touch restarts the idle timer and stops the wiggle on the
			// hint button.
			if (Input.GetMouseButton(0)) {
				playerIdleDuration = 0;
				buttonHint.transform.DOKill();
			}
			long hints = AppController.Instance.Hints;
			// The text is rewritten only when the count changes, not every frame.
			if (lastHints != hints) {
				hintQuantityText.text = hints.ToString();
				lastHints = hints;
			}
			// Runs every frame so the sub-buttons follow hints gained or spent elsewhere.
			UpdateButtonHint();
			
			// Panel Timer
			if (GameController.Instance.TimeRemaining <= GameController.Instance.SimulationMinResetDuration && LevelController.Instance.IsSimulated && !LevelController.Instance.IsFinished) {
				// The countdown shows only in the last seconds before the simulation reset while a
				// simulated level is still running; 2.1 seconds left shows "3".
				panelTimer.gameObject.SetActive(true);
				panelTimerText.text = Mathf.CeilToInt(GameController.Instance.TimeRemaining).ToString();
			} else {
				panelTimer.gameObject.SetActive(false);
			}

			if (!DrawController.Instance.IsHintShown && !GameController.Instance.IsCompleted && !tutorialHandHint.gameObject.activeSelf) {
				playerIdleDuration += Time.deltaTime;
				// After 10 idle seconds the button punch-rotates; subtracting 3 instead of zeroing
				// repeats the wiggle about every 3 seconds, and the IsTweening check keeps wiggles
				// from stacking.
				if (playerIdleDuration > 10) {
					var target = buttonHint.transform;
					if (!DOTween.IsTweening(target)) {
						var sequence = DOTween.Sequence();
						sequence.Append(target.DOPunchRotation(Vector3.forward * -10, 0.1f, 10, 1));
						sequence.Append(target.DOPunchRotation(Vector3.forward * 10, 0.1f, 10, 1));
						sequence.Play();
						playerIdleDuration -= 3;
					}
				}
			}
		}

		private void UpdateButtonHint()
		{
			// Sub-buttons are left untouched while the hint button is hidden.
			if (!buttonHint.gameObject.activeSelf) {
				return;
			}

			// Exactly one sub-button ends up active: inventory when hints are owned, else buy when
			// remote hint mode is 0, else video.
			buttonHintInventory	.gameObject.SetActive(AppController.Instance.Hints > 0);
			buttonHintBuy		.gameObject.SetActive(RemoteVars.Get<int>("hint", "mode") == 0 && !buttonHintInventory.gameObject.activeSelf);
			buttonHintVideo		.gameObject.SetActive(!buttonHintBuy.gameObject.activeSelf && !buttonHintInventory.gameObject.activeSelf);
			buttonHintWatchAds.forceEnabled = buttonHintInventory.gameObject.activeSelf;
			if (tutorialHandHint.gameObject.activeSelf) {
				// The hand is kept on the hint button's current position.
				tutorialHandHint.transform.position = buttonHint.transform.position;
			}
		}

		public override void OnCompleted()
		{
			StartCoroutine(ResultCoroutine());
		}

		IEnumerator ResultCoroutine()
		{
			Singleton<AlbezaController>.Instance.DisableInput();

			if (!isUserPropertiesInitialized && Tracker.IsReady)
			{
				Singleton<Tracker>.Instance.UpdateUserProperties();
				isUserPropertiesInitialized = true;

				if (SwrveLauncher.IsSDKInitialized) {
					SwrveComponent.Instance.SDK.SendQueuedEvents();
				}
			}

			// The level is read before any cleanup so later checks use the level just completed.
			var currentLevel = GameController.Instance.CurrentLevel;
			Events.GetEvent(eventId).IncrementProgress("level", 1f, true);

			Singleton<AlbezaController>.Instance.DisableInput();
			// Results wait two seconds after completion before the fade starts.
			yield return Wait.For(2.0f);
			Singleton<AlbezaController>.Instance.EnableInput();

			// The loop below waits on both flags: the fade callback sets the first, and the
			// thumbnail capture may finish later in its own callback.
			var isPanelFadeDone = false;
			var isCaptureDone = false;
			PanelFade.Show(() => {
				isPanelFadeDone = true;
				DrawController.Instance.ClearHints();

				// Save current level thumbnail
				if (!string.IsNullOrEmpty(LevelController.Instance.ThumbnailPrefix)) {
					// A thumbnail is captured only when the level has a prefix; otherwise the
					// capture flag is set at once.
					ThumbnailCapturer.Instance.Capture((texture) => {
						AppController.Instance.SaveLevelPreview(currentLevel, texture, LevelController.Instance.ThumbnailPrefix);
						isCaptureDone = true;
					});
				} else {
					isCaptureDone = true;
				}
			});
			while (!(isPanelFadeDone && isCaptureDone)) yield return null;
			PanelFade.Hide();
			panelGame.gameObject.SetActive(false);
			panelResult.gameObject.SetActive(true);

			// Level objects, drawn lines and the level itself are cleared behind the result panel.
			AppController.Instance.ClearSpawnedObjects();
			DrawController.Instance.ClearLines();
			LevelController.Instance.gameObject.SetActive(false);

			var eventItem = Events.GetEvent(eventId);
			// At or past the event target the OK button replaces Next Level; whichever is shown
			// starts at scale zero and pops in later.
			if (currentLevel >= eventItem.targetValue) {
				buttonOk.gameObject.SetActive(true);
				buttonNextLevel.gameObject.SetActive(false);
				buttonOk.transform.localScale = Vector3.zero;
			} else {
				buttonOk.gameObject.SetActive(false);
				buttonNextLevel.gameObject.SetActive(true);
				buttonNextLevel.transform.localScale = Vector3.zero;
			}

			// Result pieces start at scale zero so the staged DOScale calls below grow them from
			// nothing.
			panelRewardTitle.localScale = Vector3.zero;
			panelReward.localScale = Vector3.zero;
			rewardCoin.gameObject.SetActive(rewardType == 0);
			rewardHint.gameObject.SetActive(rewardType == 1);
			rewardText.text = reward.ToString();

			for (int i = 0; i < animatedTransforms.Length; i++) {
				animatedTransforms[i].transform.localScale = Vector3.zero;
			}

			ribbonCompleted.alpha = 0;

			yield return Wait.For(0.3f);

			// Complete title
			var scale = ribbonCompleted.transform.localScale.x;
			ribbonCompleted.transform.localScale = Vector2.one * 3;
			ribbonCompleted.transform.DOScale(scale, 0.3f).SetEase(Ease.InQuad).OnComplete(() => {
				confetti.SetActive(true);
				Singleton<AlbezaController>.Instance.TriggerTaptic(2);
			});
			ribbonCompleted.DOFade(1.0f, 0.2f);
			yield return Wait.For(0.1f);
			Singleton<AudioManager>.Instance.Play(soundComplete);
			yield return Wait.For(0.9f);

			// Reward
			panelRewardTitle.DOScale(1.0f, 0.3f).SetEase(Ease.OutBack);
			yield return Wait.For(0.1f);
			panelReward.DOScale(1.0f, 0.3f).SetEase(Ease.OutBack);
			yield return Wait.For(0.5f);
			
			// Button
			if (currentLevel >= eventItem.targetValue) {
				buttonOk.DOScale(1.0f, 0.3f).SetEase(Ease.OutBack);
			} else {
				buttonNextLevel.DOScale(1.0f, 0.3f).SetEase(Ease.OutBack);
			}
			yield return Wait.For(0.1f);

			// Animated items
			for (int i = 0; i < animatedTransforms.Length; i++) {
				// Only active items animate, 0.1 seconds apart; inactive ones stay at scale zero.
				if (animatedTransforms[i].gameObject.activeSelf) {
					animatedTransforms[i].DOScale(1.0f, 0.3f).SetEase(Ease.OutBack);
					yield return Wait.For(0.1f);
				}
			}
		}

		public void ShowHint()
		{
			// With a hint already on screen a popup refuses another, unless remote skip mode is 2.
			if (DrawController.Instance.IsHintShown && RemoteVars.Get<int>("skip", "mode") != 2) {
				new MNPopup(Localization.GetText("hint"), Localization.GetText("no_hint"))
					.AddAction(Localization.GetText("ok"), () => {

					}).Show();
				return;
			}
			
			// Without level metadata nothing is spent and an error popup shows.
			if (LevelController.Instance.Metadata != null) {
				// Payment order: an owned hint first, then coins in mode 0 (opening the shop if
				// short), else a rewarded ad.
				if (AppController.Instance.Hints > 0) {
					AppController.Instance.AddHints(-1, GameController.Instance.CurrentGameClass);
					ShowHintInternal();
				} else {
					if (RemoteVars.Get<int>("hint", "mode") == 0) {
						int price = RemoteVars.Get<int>("hint", "price");
						if (AppController.Instance.Coins >= price) {
							AppController.Instance.AddCoins(-price, "hint");
							ShowHintInternal(price);
						} else {
							AppController.Instance.OpenShop();
						}
					} else {
						// The push counter rises before the ad; the watch counter only in the
						// reward callback.
						SecurePrefs.AddLong("tracker_hint_push", 1);
						AppController.Instance.ShowRewardedAd(() => {
							ShowHintInternal();
							SecurePrefs.AddLong("tracker_hint_watch", 1);
						}, "game");
					}
				}
			} else {
				new MNPopup(Localization.GetText("error"), Localization.GetText("unknown_error"))
					.AddAction(Localization.GetText("ok"), () => {

					}).Show();
			}
		}

		/// <summary>
		/// Price stays 0 for owned and ad hints; coin purchases pass their cost into the logged
		/// payload.
		/// </summary>
		private void ShowHintInternal(int price = 0)
		{
			LogHintEvent(price);

			DrawController.Instance.Hint();
			// Using a hint hides the tutorial hand.
			tutorialHandHint.gameObject.SetActive(false);
		}
		
		private void LogHintEvent(int price)
		{
			Singleton<Tracker>.Instance.Log("player.useHint", Tracker.PayloadBasic(), AppController.PayloadHint(price));
		}

		IEnumerator ShowTutorialChallenges()
		{
			SceneManager.LoadScene("TutorialChallenges", LoadSceneMode.Additive);
			// The additively loaded scene is polled each frame until its controller exists;
			// skipping then advances to the next level.
			while (!TutorialChallengesController.Instance) {
				yield return null;
			}
			TutorialChallengesController.Instance.onSkip.AddListener(() => {
				NextLevel();
			});
		}

		public IEnumerator NextLevelCoroutine()
		{
			Singleton<AlbezaController>.Instance.DisableInput();
			// The reward is paid on continue rather than when results show, with the currency
			// effect starting at the pointer.
			if (rewardType == 0) {
				AppController.Instance.AddCoins(reward, eventId);
				CurrencyEffectController.Instance.SpawnCoins(reward, Input.mousePosition, PanelCoins.Instance);
			} else {
				AppController.Instance.AddHints(reward, eventId);
				CurrencyEffectController.Instance.SpawnHints(reward, Input.mousePosition, PanelHints.Instance);
			}
			Singleton<AlbezaController>.Instance.SaveProgress();
			yield return Wait.For(1.5f);

			var eventItem = Events.GetEvent(eventId);
			var currentLevel = GameController.Instance.CurrentLevel;

			ResetRetryCounter();

			if (currentLevel >= eventItem.targetValue) {
				Home();
			} else {
				AppController.Instance.ShowInterstitialAd();
				// Behind the fade the Game scene is unloaded, the next level number set, and Game
				// loaded again additively.
				PanelFade.Show(() => {
					Singleton<AlbezaController>.Instance.EnableInput();

					// Clear spawned objects
					AppController.Instance.ClearSpawnedObjects();

					GameController.showHintOnRetry = false;
					SceneManager.UnloadSceneAsync("Game");
					GameController.SetGameInfo(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel + 1);
					SceneManager.LoadScene("Game", LoadSceneMode.Additive);
				});
			}
		}

		public void NextLevel()
		{
			StartCoroutine(NextLevelCoroutine());
		}

		public void Shop()
		{	
			AppController.Instance.OpenShop();
		}

		public override void Retry()
		{
			// The counter rises before the base retry runs.
			WinterFlowView.retryCount++;
			base.Retry();
		}
	}
}
