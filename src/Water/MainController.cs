/*
 * Runs the main menu scene. Awake builds an ordered list of fallback promo scenes, each gated by a
 * purchase or subscription check. Start sets up the menu, refreshes the VIP and promo panels, then
 * tries to show one promo popup. Each frame, Update lays out the cross-promo panel, the button
 * grid and the glass and table, and refreshes the VIP panel. Navigation goes through LoadScene,
 * which fades out, turns off the menu UI and loads the target additively, so this scene stays
 * loaded underneath.
 */
using DG.Tweening;
using Five;
using nn.game.stud.preferences;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Albeza.UI.CrossPromo;
using TMPro;

namespace Water
{
	public class MainController : SceneSingleton<MainController>
	{
		/// <summary>
		/// Pairs a promo scene name with a check; ShowPromoPopupIfAvailable removes entries whose
		/// check returns false.
		/// </summary>
		struct PromoInfo
		{
			public string sceneName;
			public Func<bool> isAllowed;
		}

		/// <summary>
		/// Built once in Awake, and its order is the rotation order. Entries removed as not allowed
		/// stay removed for this instance, which shrinks the range the stored rotation index must
		/// fit.
		/// </summary>
		List<PromoInfo> promoInfoList;

		/// <summary>
		/// Makes the gameplayReady event log only on the first Start of this instance.
		/// </summary>
		bool firstLaunch = true;

		/// <summary>
		/// The large negative start lets the first interval check pass, because Time.time + 10000
		/// exceeds any remote interval up to 10000 seconds.
		/// </summary>
		float lastPromoShown = -10000f;

		[Header("UI")]
		public Canvas backgroundCanvas;
		public Canvas canvas;
		public Transform mainObjects;
		public Items.Pipe pipe;
		public Items.Glass glass;
		public Transform table;
		public Image titleImage;
		public TextMeshProUGUI levelText;
		public Transform buttonPlay;
		public Transform buttonChallenge;
		public Transform buttonRateUs;
		public RectTransform panelGDPR;
		public RectTransform panelCrossPromo;
		public RectTransform panelButtons;
		public GridLayoutGroup panelButtonsGrid;
		public RectTransform buttonNoAds;
		public RectTransform panelVIP;
		public Image buttonVIPIcon;
		public RectTransform panelVIPLoading;
		public RectTransform panelVIPRetry;

		[Header("Sounds")]
		public AudioClip bgm;

		[Header("Misc")]
		public RectTransform glassAnchor;

		public PanelEventPromo[] eventPromo;
		public PanelCosmeticPromo[] cosmeticPromo;

		[HideInInspector]
		public bool isEditMode;

		protected override void Awake()
		{
			// Looks the object up by name, so a later menu load reuses the existing YAdsController
			// instead of adding a second one.
			if (!GameObject.Find("AndroidCallUnity"))
			{
				new GameObject("AndroidCallUnity").AddComponent<YAdsController>();
			}
			base.Awake();

			promoInfoList = new List<PromoInfo>();

			promoInfoList.Add(new PromoInfo()
			{
				sceneName = "BundleSnowPromo",
				isAllowed = () => {
					return !AppController.Instance.HasBoughtBundleSnow;
				}
			});

			promoInfoList.Add(new PromoInfo()
			{
				sceneName = "BundleStarterPromo",
				isAllowed = () => {
					return !AppController.Instance.HasBoughtBundleStarter;
				}
			});

			promoInfoList.Add(new PromoInfo()
			{
				sceneName = "BundleHappyPromo",
				isAllowed = () => {
					return !AppController.Instance.HasBoughtBundle1;
				}
			});

			promoInfoList.Add(new PromoInfo()
			{
				sceneName = "BundleSuperPromo",
				isAllowed = () => {
					return !AppController.Instance.HasBoughtBundleSuper;
				}
			});

			promoInfoList.Add(new PromoInfo()
			{
				sceneName = "VIPPromo",
				isAllowed = () => {
					// The VIP promo qualifies only while subscriptions are enabled and the player
					// is not subscribed.
					return !AppController.Instance.IsSubscribing && AppController.Instance.IsSubscriptionEnabled;
				}
			});
		}

		public void Start()
		{
			PanelFade.Hide(null);

			UpdateObjects();

			backgroundCanvas.worldCamera = Singleton<Albeza.CameraEx>.Instance.Camera;
			pipe.waterCount = 40;
			pipe.Open();
			// Shows the challenge button only when the remote feature flag is on and the level
			// from the challenge_min_level remote var is unlocked.
			buttonChallenge.gameObject.SetActive(AppController.Instance.IsChallengeEnabled && AppController.Instance.IsLevelUnlocked(RemoteVars.Get<int>("ui", "challenge_min_level")));
			buttonRateUs.gameObject.SetActive(false);
			
			SetMainUIEnabled(true);

			if (ThumbnailCapturer.Instance == null)
			{
				Singleton<Albeza.CameraEx>.Instance.gameObject.AddComponent<ThumbnailCapturer>();
			}

			levelText.text = "LEVEL " + AppController.Instance.CurrentLevel;

			glass.ResetState();

			UpdateGDPRUI();

			AudioManager.Instance.PlayMusic(bgm);

			if (firstLaunch)
			{
				Albeza.Tracker.Instance.Log("ui.gameplayReady", Albeza.Tracker.PayloadBasic());

				firstLaunch = false;
			}

			// UpdatePanelVIP reads the resulting subscription info state. AccessVIP's retry path
			// calls this with true instead.
			AppController.Instance.UpdateSubscription(false);

			UpdatePanelVIP();

			// This must run before ShowPromoPopupIfAvailable, which picks among the panels that
			// are active.
			UpdatePromoVisibility();

			ShowPromoPopupIfAvailable();
		}

		void Update()
		{
			// With remove-ads owned, the grid uses 10 columns at x = 0 and the cross-promo panel
			// is hidden. Otherwise the grid uses 2 columns at x = 271.
			if (Albeza.AlbezaController.Instance.HasRemoveAds)
			{
				panelCrossPromo.gameObject.SetActive(false);
				panelButtons.anchoredPosition = new Vector2(0f, panelButtons.anchoredPosition.y);
				panelButtonsGrid.constraintCount = 10;
				if (buttonNoAds.gameObject.activeSelf)
				{
					buttonNoAds.gameObject.SetActive(false);
				}
			}
			else
			{
				if (panelCrossPromo.gameObject.activeSelf)
				{
					// The cross-promo panel shows only with no fade running and this as the only
					// loaded scene. Any additive scene hides it until unloaded.
					if (PanelFade.Instance.isFading || SceneManager.sceneCount > 1)
					{
						panelCrossPromo.gameObject.SetActive(false);
					}
				}
				if (!panelCrossPromo.gameObject.activeSelf && !PanelFade.Instance.isFading && SceneManager.sceneCount == 1)
				{
					panelCrossPromo.gameObject.SetActive(true);
				}
				panelButtons.anchoredPosition = new Vector2(271f, panelButtons.anchoredPosition.y);
				panelButtonsGrid.constraintCount = 2;
				if (!buttonNoAds.gameObject.activeSelf)
				{
					buttonNoAds.gameObject.SetActive(true);
				}
			}

			// Places the anchor halfway between the title and the play button. For example, y 1600
			// and y 400 give 1000. Its position is then converted as a screen point to world space
			// for the glass, and the table sits 0.864 units lower.
			glassAnchor.transform.position = new Vector2(glassAnchor.transform.position.x, (titleImage.transform.position.y + buttonPlay.position.y) * 0.5f);

			glass.transform.position = Singleton<Albeza.CameraEx>.Instance.Camera.ScreenToWorldPoint(glassAnchor.transform.position).ToVector2();
			table.transform.position = glass.transform.position + Vector3.down * 0.864f;

			UpdatePanelVIP();
		}

		public void UpdatePanelVIP()
		{
			if (AppController.Instance.IsSubscriptionEnabled)
			{
				// Animates only on the change from hidden to shown (scale from 0 to 1 over 0.3 s),
				// so calling this every frame does not restart the tween.
				if (!panelVIP.gameObject.activeSelf)
				{
					panelVIP.gameObject.SetActive(true);
					panelVIP.transform.localScale = Vector3.zero;
					panelVIP.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
				}
			}
			else
			{
				panelVIP.gameObject.SetActive(false);
			}

			if (panelVIP.gameObject.activeSelf)
			{
				int splashCoins = AppController.Instance.GetUnredeemedSubscriptionRewardCoins();
				int boosterCoins = AppController.Instance.GetUnredeemedSubscriptionRewardHints();
				// The badge shows while unredeemed subscription coins or hints are above zero.
				buttonVIPIcon.gameObject.SetActive(splashCoins > 0 || boosterCoins > 0);
			}

			switch (AppController.Instance.CurrentSubscriptionInfoState)
			{
				case AppController.SubscriptionInfoState.Requested:
					panelVIPLoading.gameObject.SetActive(true);
					panelVIPRetry.gameObject.SetActive(false);
					break;
				case AppController.SubscriptionInfoState.Error:
					panelVIPLoading.gameObject.SetActive(false);
					panelVIPRetry.gameObject.SetActive(true);
					break;
				case AppController.SubscriptionInfoState.Ready:
					panelVIPLoading.gameObject.SetActive(false);
					panelVIPRetry.gameObject.SetActive(false);
					break;
			}
		}

		public void UpdatePromoVisibility()
		{
			for (int i = 0; i < eventPromo.Length; i++)
			{
				eventPromo[i].UpdateVisibility();
			}

			for (int i = 0; i < cosmeticPromo.Length; i++)
			{
				cosmeticPromo[i].UpdateVisibility();
			}
		}

		/// <summary>
		/// Shows at most one promo per call, in this priority: the first active event panel, then
		/// the first active cosmetic panel, then the next scene in the rotating list. Only a shown
		/// promo restarts the interval.
		/// </summary>
		public void ShowPromoPopupIfAvailable()
		{
			// With an interval of 60 and the last promo at t = 100, every call before t = 160
			// returns here.
			if (Time.time - lastPromoShown < RemoteVars.Get<int>("promo", "interval"))
			{
				return;
			}

			// Blocks only when both session order and level are below their minimums. For example,
			// with minimums 3 and 5, session 1 at level 6 passes.
			if (AppController.Instance.SessionOrder < RemoteVars.Get<int>("promo", "min_session") && AppController.Instance.CurrentLevel < RemoteVars.Get<int>("promo", "min_level"))
			{
				return;
			}
			
			bool success = false;

			PanelEventPromo promoEvent = null;
			for (int i = 0; i < eventPromo.Length; i++)
			{
				if (eventPromo[i].gameObject.activeSelf)
				{
					promoEvent = eventPromo[i];
					break;
				}
			}
			if (promoEvent != null)
			{
				// Each event auto-opens once per id. Clearing the stored id when no event panel is
				// active lets the next event open even if it reuses an id.
				if (SecurePrefs.GetString(AppController.EventIdPopupShown) != promoEvent.id)
				{
					promoEvent.OnClick();
					success = true;

					SecurePrefs.SetString(AppController.EventIdPopupShown, promoEvent.id);
				}
			}
			else
			{
				SecurePrefs.DeleteKey(AppController.EventIdPopupShown);
			}

			if (!success)
			{
				PanelCosmeticPromo promoBundle = null;
				for (int i = 0; i < cosmeticPromo.Length; i++)
				{
					if (cosmeticPromo[i].gameObject.activeSelf)
					{
						promoBundle = cosmeticPromo[i];
						break;
					}
				}
				if (promoBundle != null)
				{
					if (SecurePrefs.GetString(AppController.BundleIdPopupShown) != promoBundle.id)
					{
						promoBundle.OnClick();
						success = true;

						SecurePrefs.SetString(AppController.BundleIdPopupShown, promoBundle.id);
					}
				}
				else
				{
					SecurePrefs.DeleteKey(AppController.BundleIdPopupShown);
				}
			}

			if (!success)
			{
				// Advances i only when nothing was removed, because RemoveAt shifts the later
				// entries down into slot i.
				for (int i = 0; i < promoInfoList.Count;)
				{
					if (!promoInfoList[i].isAllowed())
					{
						promoInfoList.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}

				if (promoInfoList.Count > 0)
				{
					int promoOrder = SecurePrefs.GetInt(AppController.PromoOrderPrefsKey);
					// The stored index can outgrow the shrunk list. For example, with 5 entries
					// and 4 stored, removing 2 leaves 3 entries, so 0 is used.
					if (promoOrder >= promoInfoList.Count)
					{
						promoOrder = 0;
					}
					SceneManager.LoadScene(promoInfoList[promoOrder].sceneName, LoadSceneMode.Additive);
					success = true;

					promoOrder++;
					// Stores the next index with wraparound: showing index 2 of 3 stores 0.
					if (promoOrder >= promoInfoList.Count)
					{
						promoOrder = 0;
					}
					
					SecurePrefs.SetInt(AppController.PromoOrderPrefsKey, promoOrder);
				}
			}

			if (success)
			{
				lastPromoShown = Time.time;
			}
		}

		public void SetMainUIEnabled(bool enabled)
		{
			canvas.gameObject.SetActive(enabled);
			mainObjects.gameObject.SetActive(enabled);
		}

		/// <summary>
		/// Shows the panel only when a consent is missing, GDPR applies, and no GDPR scene is
		/// already loaded.
		/// </summary>
		public void UpdateGDPRUI()
		{
			panelGDPR.gameObject.SetActive(false);

			if (!Albeza.AlbezaController.Instance.AnalyticsConsent || !Albeza.AlbezaController.Instance.AdsConsent)
			{
				if (SceneSingleton<GDPRController>.Instance == null && Albeza.AlbezaController.Instance.IsGDPRApplicable)
				{
					panelGDPR.gameObject.SetActive(true);
				}
			}
		}

		public void LoadScene(string name)
		{
			LoadScene(name, false);
		}

		public void LoadScene(string name, bool unloadUnusedAssets)
		{
			// Input stays off until the fade completes, so no taps land mid-fade. Spawned objects
			// are cleared and the menu is hidden before the additive load.
			Albeza.AlbezaController.Instance.DisableInput();

			PanelFade.Show(() =>
			{
				if (unloadUnusedAssets)
				{
					Resources.UnloadUnusedAssets();
				}

				Albeza.AlbezaController.Instance.EnableInput();

				AppController.Instance.ClearSpawnedObjects();

				SetMainUIEnabled(false);

				SceneManager.LoadScene(name, LoadSceneMode.Additive);
			});
		}

		public void LoadGame()
		{
			Flows.Views.MainFlowView.ResetRetryCounter();

			GameController.SetGameInfo("main", AppController.Instance.CurrentLevel);
			// Passing true unloads unused assets behind the fade before the Game scene loads.
			LoadScene("Game", true);
		}

		public void ChooseLevels()
		{
			YAdsController.ShowFullVideo(4,"选择关卡界面全屏视屏");
			
			YAdsController.ShowInsert(3,"选择关卡界面插屏");
			
			LoadScene("Levels");
		}

		public void ChooseChallenges()
		{
			LoadScene("Challenges");
		}

		public void GotoShop()
		{
			AppController.Instance.OpenShop();
		}

		public void GotoCosmetic()
		{
			AppController.Instance.OpenCosmetic();

			SecurePrefs.AddLong(AppController.TkCollectionPush, 1);
		}

		public void ShowRateUs()
		{
			AppController.Instance.ShowRateUs((result) =>
			{
				if (result)
				{
					buttonRateUs.gameObject.SetActive(false);
				}
			});
		}

		public void ShowSettings()
		{
			AppController.Instance.OpenSettings();
		}

		public void ShowGDPR()
		{
			StartCoroutine(ShowGDPRCoroutine());
		}

		/// <summary>
		/// Each tap does exactly one thing: nothing while loading; a forced refresh while the retry
		/// overlay shows; the Subscription scene for subscribers; otherwise the shop on tab 2.
		/// </summary>
		public void AccessVIP()
		{
			if (panelVIPLoading.gameObject.activeSelf)
			{
				return;
			}

			if (panelVIPRetry.gameObject.activeSelf)
			{
				AppController.Instance.UpdateSubscription(true);
				UpdatePanelVIP();
				return;
			}

			if (AppController.Instance.IsSubscribing)
			{
				SceneManager.LoadScene("Subscription", LoadSceneMode.Additive);
			}
			else
			{
				ShopController.currentTabIndex = 2;
				GotoShop();
			}
		}

		IEnumerator ShowGDPRCoroutine()
		{
			SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);
			// An additive load finishes on a later frame, so this polls each frame until the GDPR
			// controller exists before calling it.
			while (SceneSingleton<GDPRController>.Instance == null)
			{
				yield return null;
			}
			SceneSingleton<GDPRController>.Instance.ShowIntro();
		}

		public void FixGDPRSettings()
		{
			StartCoroutine(FixGDPRSettingsCoroutine());
		}

		IEnumerator FixGDPRSettingsCoroutine()
		{
			SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);
			while (SceneSingleton<GDPRController>.Instance == null)
			{
				yield return null;
			}
			SceneSingleton<GDPRController>.Instance.ShowSettings();
		}

		public void UpdateObjects()
		{
			AppController.Instance.ApplyWaterColor();
			glass.UpdateTheme();
		}

		void OnApplicationPause(bool pause)
		{
			// Runs only on resume (pause false), and only when the controller is ready, ad
			// preloading is allowed and remove-ads is not owned.
			if (!pause && Albeza.AlbezaController.IsReady && Albeza.AlbezaController.Instance.IsAllowedToPreloadAds && !Albeza.AlbezaController.Instance.HasRemoveAds)
			{
				Thumbnail.Refresh();
			}
		}
	}
}
