/*
 * Handles the flip game's UI. Start shows the stored best score and the current score, and
 * SetScore raises the best as scores climb. The revive panel offers two exits. Revive charges the
 * flip_revive price and hands the score to FlipFlow.reviveScore, while SkipRevive does not. Both
 * record the score with CompleteLevel, save, and reload Game behind a fade.
 */
using UnityEngine;
using UnityEngine.UI;
using Five;
using Albeza;
using Water.Items;
using UnityEngine.SceneManagement;

namespace Water
{
	namespace Flows
	{
		namespace Views
		{
			public class FlipFlowView : BaseFlowView
			{
				public SecureInt currentScore;
				public int bestScore;

				public TMPro.TextMeshProUGUI scoreText;
				public TMPro.TextMeshProUGUI bestScoreText;
				public RectTransform tutorial;

				public RectTransform panelRevive;
				public TMPro.TextMeshProUGUI panelReviveText;

				void Start()
				{
					// The best score is stored as the star value of flip level 1.
					bestScore = Singleton<AppController>.Instance.GetLevelStars("flip", 1);
					bestScoreText.text = bestScore.ToString();
					SetScore(currentScore);
					panelReviveText.text = RemoteVars.Get<int>("game", "flip_revive").ToString();
					tutorial.gameObject.SetActive(true);
					panelRevive.gameObject.SetActive(false);
				}

				public void SetScore(SecureInt score)
				{
					scoreText.text = score.ToString();
					// The best score updates only on a strict rise: with a best of 12, a score of
					// 15 sets 15, while 12 leaves it unchanged.
					if (bestScore < score.Value)
					{
						bestScore = score.Value;
						bestScoreText.text = bestScore.ToString();
					}
					currentScore = score;
				}
				public void HideTutorial()
				{
					tutorial.gameObject.SetActive(false);
				}
				public void ShowRevive()
				{
					panelRevive.gameObject.SetActive(true);
				}
				public void Revive()
				{
					int price = RemoteVars.Get<int>("game", "flip_revive");
					if (Singleton<AppController>.Instance.Coins >= price)
					{
						Singleton<AppController>.Instance.AddCoins(-price, "revive_flip");
						// CompleteLevel and SaveProgress run before the fade, so the score is
						// stored before the scene reloads.
						Singleton<AppController>.Instance.CompleteLevel("flip", 1, currentScore.Value);

						Singleton<AlbezaController>.Instance.SaveProgress();
						Singleton<AlbezaController>.Instance.DisableInput();
						PanelFade.Show(() =>
						{
							PanelFade.Hide();
							Singleton<AlbezaController>.Instance.EnableInput();
							Singleton<AppController>.Instance.ClearSpawnedObjects();
							// A static field, so the score outlives the Game scene unload.
							FlipFlow.reviveScore = currentScore;
							SceneManager.UnloadSceneAsync("Game");
							GameController.SetGameInfo("flip", 1);
							SceneManager.LoadScene("Game", LoadSceneMode.Additive);
						});
					}
					else
						Singleton<AppController>.Instance.OpenShop();
				}
				public void SkipRevive()
				{
					Singleton<AppController>.Instance.CompleteLevel("flip", 1, currentScore.Value);

					Singleton<AlbezaController>.Instance.SaveProgress();
					Singleton<AlbezaController>.Instance.DisableInput();
					PanelFade.Show(() =>
					{
						Singleton<AlbezaController>.Instance.EnableInput();
						Singleton<AppController>.Instance.ClearSpawnedObjects();
						SceneManager.UnloadSceneAsync("Game");
						GameController.SetGameInfo("flip", 1);
						SceneManager.LoadScene("Game", LoadSceneMode.Additive);
					});
				}
			}
		}
	}
}
