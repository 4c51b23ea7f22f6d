/*
 * Drives the UI of the dont_drop challenge. Initialize fills the game panel from GameController,
 * AppController and RemoteVars, and UpdateTimer, HideTimer, HideTutorial and MarkHintShown adjust
 * it during play. OnCompleted runs ResultCoroutine, which swaps the game panel for the result
 * panel behind a PanelFade. BonusReward or NextLevel then pays the reward and reloads Game, or
 * loads Challenges once the level counter passes the count. ShowHint sets the static
 * DontDropFlow.showHintOnRetry, and OnCompleted and Home clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Five;
using Albeza;

namespace Water
{
	namespace Flows
	{
		namespace Views
		{
			public class DontDropFlowView : BaseFlowView
			{
				/// <summary>
				/// Coin amounts read from RemoteVars in Initialize. BonusReward folds bonusReward
				/// into reward before NextLevel pays it out.
				/// </summary>
				int reward, bonusReward;
				/// <summary>
				/// Set by ShowHint or MarkHintShown. Once it is true, a further ShowHint only shows
				/// the no_hint popup, and the result screen keeps the watch-video path.
				/// </summary>
				bool isHintShown;

				[Header("Panel Game")]
				public RectTransform panelGame;
				public TMPro.TextMeshProUGUI levelText;
				public RectTransform panelTimer;
				public TMPro.TextMeshProUGUI panelTimerText;
				public TMPro.TextMeshProUGUI buttonHintPriceText;
				[Header("Panel Result")]
				public RectTransform panelResult;
				public TMPro.TextMeshProUGUI rewardText;
				public RectTransform panelReward;
				public TMPro.TextMeshProUGUI bonusRewardText;
				public RectTransform buttonWatchVideo;
				public RectTransform buttonSkip;
				public RectTransform buttonNextLevel;
				public RectTransform[] resultAnimatedTransforms;
				[Header("Tutorial")]
				public RectTransform tutorial;

				public AudioClip soundPop;

				public override void Initialize()
				{
					levelText.text = SceneSingleton<GameController>.Instance.CurrentLevel + "/" + Singleton<AppController>.Instance.GetLevelCount("dont_drop");
					tutorial.gameObject.SetActive(SceneSingleton<GameController>.Instance.CurrentLevel == 1 && !Singleton<AppController>.Instance.IsChallengeCompleted("dont_drop"));
					buttonHintPriceText.text = RemoteVars.Get<int>("game", "dont_drop_hint").ToString();
					panelResult.gameObject.SetActive(false);
					reward = RemoteVars.Get<int>("game", "dont_drop_reward");
					bonusReward = RemoteVars.Get<int>("game", "dont_drop_reward_video");
					rewardText.text = reward.ToString();
					// Passes bonusReward under the key "0", then upper-cases the text and appends
					// a question mark.
					bonusRewardText.text = Localization.GetText("plus_coins", new Dictionary<string, string> { { "0", bonusReward.ToString() } }).ToUpper() + "?";
					for (int i = 0; i < resultAnimatedTransforms.Length; i++)
						resultAnimatedTransforms[i].transform.localScale = Vector3.zero;
					buttonSkip.gameObject.SetActive(false);
				}
				public void UpdateTimer(float time)
				{
					if (!panelTimer.gameObject.activeSelf)
						panelTimer.gameObject.SetActive(true);
					// Rounds up, so 2.1 seconds shows as 3 and the label reads 0 only at exactly
					// zero.
					panelTimerText.text = Mathf.CeilToInt(time).ToString();
				}
				public void HideTimer()
				{
					panelTimer.gameObject.SetActive(false);
				}
				public void HideTutorial()
				{
					tutorial.gameObject.SetActive(false);
				}
				public void PlayPopSound()
				{
					Singleton<AudioManager>.Instance.Play(soundPop);
				}
				public void MarkHintShown()
				{
					isHintShown = true;
				}

				public override void OnCompleted()
				{
					// Cleared here so that the flag ShowHint set does not carry into the next
					// level load.
					DontDropFlow.showHintOnRetry = false;
					StartCoroutine(ResultCoroutine());
				}
				private IEnumerator ResultCoroutine()
				{
					Singleton<AlbezaController>.Instance.DisableInput();
					yield return Wait.For(1f);
					buttonNextLevel.gameObject.SetActive(false);
					// Without a bought hint, the video bonus and skip are hidden and only
					// next-level shows. With a hint, next-level stays hidden and the watch-video
					// button keeps its state.
					if (!isHintShown)
					{
						bonusRewardText.gameObject.SetActive(false);
						buttonWatchVideo.gameObject.SetActive(false);
						buttonSkip.gameObject.SetActive(false);
						buttonNextLevel.gameObject.SetActive(true);
					}
					bool done = false;
					// The panel swap happens inside the fade callback, and done lets the coroutine
					// wait for that callback before animating.
					PanelFade.Show(delegate
					{
						Singleton<AlbezaController>.Instance.EnableInput();
						PanelFade.Hide();
						Singleton<AppController>.Instance.ClearSpawnedObjects();
						SceneSingleton<LevelController>.Instance.gameObject.SetActive(false);

						panelGame.gameObject.SetActive(false);
						panelResult.gameObject.SetActive(true);

						done = true;
					});
					while (!done)
						yield return null;
					// Each element scales to 1 over 0.3s with OutBack, started 0.1s apart, so with
					// four elements the last starts 0.3s after the first.
					for (int i = 0; i < resultAnimatedTransforms.Length; i++)
					{
						resultAnimatedTransforms[i].transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
						yield return Wait.For(0.1f);
					}
					// The skip button pops in 1.5s later only when the video button is on screen.
					if (buttonWatchVideo.gameObject.activeSelf)
					{
						yield return Wait.For(1.5f);
						buttonSkip.gameObject.SetActive(true);
						buttonSkip.transform.localScale = Vector3.zero;
						buttonSkip.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
					}
				}

				public void ShowHint()
				{
					if (isHintShown)
					{
						var popup = new MNPopup(Localization.GetText("hint"), Localization.GetText("no_hint"));
						popup.AddAction(Localization.GetText("ok"), delegate
						{

						});
						popup.Show();
						return;
					}
					int price = RemoteVars.Get<int>("game", "dont_drop_hint");
					if (Singleton<AppController>.Instance.Coins >= price)
					{
						// Coins are taken only if Hint returns true. A false result shows no_hint,
						// yet the hint still counts as used below.
						if (((DontDropFlow)SceneSingleton<LevelController>.Instance.Flow).Hint())
							Singleton<AppController>.Instance.AddCoins(-price, "dont_drop_hint");
						else
						{
							var popup = new MNPopup(Localization.GetText("hint"), Localization.GetText("no_hint"));
							popup.AddAction(Localization.GetText("ok"), delegate
							{
							});
							popup.Show();
						}
						isHintShown = true;
						DontDropFlow.showHintOnRetry = true;
					}
					else
						Singleton<AppController>.Instance.OpenShop();
				}
				public void BonusReward()
				{
					Singleton<AppController>.Instance.ShowRewardedAd(delegate
					{
						// The bonus is added only in the ad callback, then NextLevel pays the sum,
						// e.g. 20 + 40 pays 60 coins.
						reward += bonusReward;
						rewardText.text = reward.ToString();

						NextLevel();
					},"dont_drop_bonus_reward");
				}
				public void NextLevel()
				{
					StartCoroutine(NextLevelCoroutine());
				}
				public IEnumerator NextLevelCoroutine()
				{
					Singleton<AlbezaController>.Instance.DisableInput();
					// Coins are credited, the coin effect is spawned at the reward panel and
					// progress is saved before the 1.5s wait.
					Singleton<AppController>.Instance.AddCoins(reward, "challenge_dont_drop");
					Singleton<CurrencyEffectController>.Instance.SpawnCoins(reward, panelReward.transform.position, PanelCoins.Instance);
					Singleton<AlbezaController>.Instance.SaveProgress();

					yield return Wait.For(1.5f);
					// When the dont_drop current level exceeds the count, e.g. 21 of 20,
					// Challenges replaces Game. Otherwise Game is loaded again.
					if (Singleton<AppController>.Instance.GetLevelCurrent("dont_drop") > Singleton<AppController>.Instance.GetLevelCount("dont_drop"))
						PanelFade.Show(() =>
						{
							Singleton<AlbezaController>.Instance.EnableInput();
							Singleton<AppController>.Instance.ClearSpawnedObjects();
							SceneManager.UnloadSceneAsync("Game");
							SceneManager.LoadScene("Challenges", LoadSceneMode.Additive);
						});
					else
					{
						// Game info is set before the fade, so it is in place when the fade
						// callback reloads the Game scene.
						GameController.SetGameInfo("dont_drop", Singleton<AppController>.Instance.GetLevelCurrent("dont_drop"));
						Singleton<AlbezaController>.Instance.DisableInput();
						PanelFade.Show(() =>
						{
							Singleton<AlbezaController>.Instance.EnableInput();
							Singleton<AppController>.Instance.ClearSpawnedObjects();
							SceneManager.UnloadSceneAsync("Game");
							SceneManager.LoadScene("Game", LoadSceneMode.Additive);
						});
					}
				}

				public override void Home()
				{
					DontDropFlow.showHintOnRetry = false;
					base.Home();
				}
			}
		}
	}
}
