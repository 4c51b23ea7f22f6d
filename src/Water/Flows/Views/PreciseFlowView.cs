/*
 * Drives the screen for the "precise" challenge from the static level and lives counters in
 * PreciseFlow. Initialize fills the level counter, life icons, revive cost and tutorial, and hides
 * the revive panel until ShowRevive is called. On completion it awards coins and waits. After the
 * last level it marks the challenge done and fades back to the Challenges scene; otherwise it
 * advances the level and calls Retry. Revive spends the remote-configured coin cost to restore
 * lives, or opens the shop when coins are short.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Five;
using System.Collections;
using Water.Flows;

namespace Water.Flows.Views
{
	public class PreciseFlowView : BaseFlowView
	{
		public TextMeshProUGUI levelText;
		public RectTransform panelTimer;
		public TextMeshProUGUI panelTimerText;
		public RectTransform tutorial;
		public RectTransform panelRevive;
		public TextMeshProUGUI panelReviveText;
		public Image[] activeLives;
		public Vector3 glassPosition;

		public override void Initialize()
		{
			levelText.text = string.Format("{0}/{1}", PreciseFlow.currentLevel, Singleton<AppController>.Instance.GetLevelCount("precise"));

			for (int i = 0; i < activeLives.Length; i++)
			{
				// Icon i is shown only while i is below currentLives; with 3 lives and 5 icons,
				// indices 0 to 2 show and 3 to 4 hide.
				activeLives[i].gameObject.SetActive(i < PreciseFlow.currentLives);
			}

			panelReviveText.text = RemoteVars.Get<int>("game", "precise_revive").ToString();

			tutorial.gameObject.SetActive(PreciseFlow.currentLevel == 1);

			panelRevive.gameObject.SetActive(false);
		}

		public void ShowRevive()
		{
			panelRevive.gameObject.SetActive(true);
		}

		public void HideTutorial()
		{
			tutorial.gameObject.SetActive(false);
		}

		public void UpdateTimer(float time)
		{
			if (!panelTimer.gameObject.activeSelf)
			{
				panelTimer.gameObject.SetActive(true);
			}

			// CeilToInt rounds up, so 0.2 seconds left shows "1", and 0 appears only once time
			// reaches zero or below.
			panelTimerText.text = Mathf.CeilToInt(time).ToString();
		}

		public void HideTimer()
		{
			panelTimer.gameObject.SetActive(false);
		}

		public override void OnCompleted()
		{
			StartCoroutine(ResultCoroutine());
		}

		private IEnumerator ResultCoroutine()
		{
			int coins = 5;
			Singleton<AppController>.Instance.AddCoins(coins, "challenge_precise");

			Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, glassPosition, PanelCoins.Instance);

			yield return Wait.For(1.5f);

			// The ">=" makes the level equal to the level count the final one, which ends the
			// challenge instead of advancing.
			if (PreciseFlow.currentLevel >= Singleton<AppController>.Instance.GetLevelCount("precise"))
			{
				Singleton<AppController>.Instance.SetChallengeCompleted("precise", true);

				PreciseFlow.ResetProgress();

				// Input stays off during the fade and is turned back on in its callback, before
				// the scene swap.
				Singleton<Albeza.AlbezaController>.Instance.DisableInput();

				PanelFade.Show(() =>
				{
					Singleton<Albeza.AlbezaController>.Instance.EnableInput();

					Singleton<AppController>.Instance.ClearSpawnedObjects();

					SceneManager.UnloadSceneAsync("Game");
					SceneManager.LoadScene("Challenges", LoadSceneMode.Additive);
				});
			}
			else
			{
				PreciseFlow.currentLevel++;
				Retry();
			}

			// Progress is saved after either branch, including the level increment in the else
			// branch.
			Singleton<Albeza.AlbezaController>.Instance.SaveProgress();
		}

		public void Revive()
		{
			// This is the same remote value that Initialize shows as the revive cost, so the shown
			// price and the charged price match.
			int coins = RemoteVars.Get<int>("game", "precise_revive");
			if (Singleton<AppController>.Instance.Coins >= coins)
			{
				Singleton<AppController>.Instance.AddCoins(-coins, "revive_precise");

				PreciseFlow.ResetLives();

				Retry();
			}
			else
			{
				Singleton<AppController>.Instance.OpenShop();
			}
		}

		public void SkipRevive()
		{
			// Skipping clears progress before retrying, where Revive resets only the lives.
			PreciseFlow.ResetProgress();
			Retry();
		}

		public override void Home()
		{
			var popup = new MNPopup(Five.Localization.GetText("quit"), Five.Localization.GetText("precise_quit_confirm"));
			popup.AddAction(Five.Localization.GetText("no").ToUpper(), () => { });
			// Only the yes action calls base.Home; the no action's callback is empty.
			popup.AddAction(Five.Localization.GetText("yes").ToUpper(), () => base.Home());
			popup.Show();
		}
	}
}
