/*
 * Drives the in-game and level-complete UI of the main game mode: the hint/skip controls, ink
 * meter, timer, result screen and level navigation. Initialize sets up the game panel once per
 * scene load, then Update refreshes the ink, stars, hint buttons and timer every frame until the
 * level is completed. OnCompleted starts ResultCoroutine, which saves stars and playtime, may
 * offer an ad for a third star, then swaps to the result panel and animates it. Buttons on both
 * panels call the public methods (ShowHint, SkipLevel, NextLevel, Retry, GetFreePrize and others).
 * Those methods move between levels by fading, unloading the additive "Game" scene and loading
 * "Game" or "Levels".
 */
using DG.Tweening;
using Five;
using Five.Module.Launcher;
using Albeza;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Water.Flows;
using Random = UnityEngine.Random;

namespace Water.Flows.Views
{
    public class MainFlowView : BaseFlowView
    {
        [Header("UI")]
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI hintQuantityText;
        public RectTransform tutorialGacha;
        [Header("Panel Game")]
        public RectTransform panelGame;
        public Slider ink;
        public TextMeshProUGUI inkText;
        public Image[] inkStars;
        public Button buttonHint;
        public RectTransform buttonHintInventory;
        public RectTransform buttonHintBuy;
        public RectTransform buttonHintFree;
        public RectTransform buttonHintVideo;
        public TextMeshProUGUI buttonHintPriceText;
        public ButtonWatchAds buttonHintWatchAds;
        public RectTransform panelTimer;
        public TextMeshProUGUI panelTimerText;
        public RectTransform tutorialHandHint;
        [Header("Panel Hint and Skip")]
        public RectTransform panelHintAndSkip;
        public RectTransform panelHintButtonHint;
        public RectTransform panelHintPrice;
        public TextMeshProUGUI panelHintPriceText;
        public RectTransform panelHintQuantity;
        public TextMeshProUGUI panelHintQuantityText;
        [Header("Panel Result")]
        public RectTransform panelResult;
        public TextMeshProUGUI resultLevelText;
        public TextMeshProUGUI starsText;
        public CanvasGroup[] stars;
        public GameObject[] starEffects;
        public GameObject[] confetti;
        public CanvasGroup ribbonCompleted;
        public RectTransform buttonNextLevel;
        public RectTransform[] animatedTransforms;
        public RectTransform panelCrossPromo;
        public RectTransform panelButtons;
        public GridLayoutGroup panelButtonsGrid;
        [Header("Panel Prizes")]
        public RectTransform buttonGacha;
        public RectTransform buttonGachaBall;
        public RectTransform buttonFreeWater;
        public Image buttonFreeWaterImage;
        public TextMeshProUGUI buttonFreeWaterPriceText;
        public RectTransform buttonFreeGlass;
        public Image buttonFreeGlassImage;
        public Image buttonFreeGlassFace;
        public TextMeshProUGUI buttonFreeGlassPriceText;
        public RectTransform buttonFreePencil;
        public Image buttonFreePencilImage;
        public TextMeshProUGUI buttonFreePencilPriceText;
        public RectTransform buttonRateUs;
        /// <summary>
        /// Static, so it survives scene reloads: user properties are pushed to the tracker at most
        /// once per process, on the first completion after the tracker is ready.
        /// </summary>
        private static bool isUserPropertiesInitialized;
        /// <summary>
        /// Static so the count survives the "Game" scene reload done by Retry; Initialize reads it
        /// to decide whether to show the hand hint, and ApplyStarsToLevel resets it.
        /// </summary>
        public static int retryCount;
        /// <summary>
        /// Starts at -1, which no hint count matches, so the first Update always writes the
        /// quantity texts.
        /// </summary>
        private long lastHints = -1;
        /// <summary>
        /// Seconds without a mouse press while unfinished; past 10 it triggers the hint-button
        /// shake in Update.
        /// </summary>
        private float playerIdleDuration = 0;
        private bool showRateUs = false;
        private bool hasShownTutorialChallenges = false;
        /// <summary>
        /// Seconds spent in this level since the view loaded; added to the stored level playtime on
        /// completion, skip and retry.
        /// </summary>
        private float playtime = 0;
        private Cosmetics.Type freePrizeType;
        private string freePrizeId;
        [Header("Sounds")]
        public AudioClip soundStar;
        public AudioClip soundComplete;
        /// <summary>
        /// True for levels 1 to 5, where hints cost nothing; it takes priority over inventory,
        /// coins and ads in both the hint UI and ShowHint.
        /// </summary>
        private bool freeHint = false;

        public static void ResetRetryCounter()
        {
            retryCount = 0;
        }

        /// <summary>
        /// Sets one-time state for the current level; the hint UI chosen here (single button or
        /// hint-and-skip panel) stays fixed, because the Update helpers return early for whichever
        /// is inactive.
        /// </summary>
        public override void Initialize()
        {
            panelGame.gameObject.SetActive(true);
            panelResult.gameObject.SetActive(false);
            tutorialGacha.gameObject.SetActive(false);
            // The same localized title, with the level number as placeholder "0", fills both the
            // in-game label and the result panel.
            levelText.text = resultLevelText.text = Localization.GetText("level_title", new Dictionary<string, string> { { "0", GameController.Instance.CurrentLevel.ToString() } });
            panelHintPriceText.text = buttonHintPriceText.text = RemoteVars.Get<int>("hint", "price").ToString();

            // A level that already has stars is being replayed, so its stored playtime is reset
            // and this run's playtime is counted from zero.
            if (Singleton<AppController>.Instance.GetLevelStars(GameController.Instance.CurrentLevel) > 0)
            {
                Singleton<AppController>.Instance.ResetLevelPlaytime(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel);
            }

            // The star tutorial plays only once, on level 2; the pref is set right after starting
            // it, so a reload during the tutorial won't repeat it.
            if (GameController.Instance.CurrentLevel == 2 && !SecurePrefs.GetBool("tutorial_stars"))
            {
                StartCoroutine(ShowTutorialStars());
                SecurePrefs.SetBool("tutorial_stars", true);
            }

            hasShownTutorialChallenges = SecurePrefs.GetBool("tutorial_challenges");
            // The hand pointer appears after the second retry (retryCount of 2 or more) when no
            // hint-on-retry is pending and the level is at or below the remote "hand" limit; e.g.
            // with a limit of 5, level 3 after two retries shows it.
            tutorialHandHint.gameObject.SetActive(retryCount >= 2 && !GameController.showHintOnRetry && GameController.Instance.CurrentLevel <= RemoteVars.Get<int>("hint", "hand"));

            // Skip mode 1 replaces the single hint button with the combined hint-and-skip panel.
            if (RemoteVars.Get<int>("skip", "mode") == 1) {
                buttonHint.gameObject.SetActive(false);
                panelHintAndSkip.gameObject.SetActive(true);
                UpdatePanelHintAndSkip();
            } else {
                buttonHint.gameObject.SetActive(true);
                panelHintAndSkip.gameObject.SetActive(false);
                UpdateButtonHint();
            }

            freeHint = GameController.Instance.CurrentLevel <= 5;
        }

        /// <summary>
        /// Blocks drawing while the additive "TutorialStars" scene is open and turns it back on
        /// once that scene has unloaded itself.
        /// </summary>
        private IEnumerator ShowTutorialStars()
        {
            DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
            SceneManager.LoadScene("TutorialStars", LoadSceneMode.Additive);
            // LoadScene finishes on the next frame, so one frame is skipped before polling
            // isLoaded; polling at once would find it not yet loaded and end straight away.
            yield return null;
            while (SceneManager.GetSceneByName("TutorialStars").isLoaded)
            {
                yield return null;
            }
            DrawController.Instance.SetDrawMode(DrawController.DrawMode.Enabled);
        }

        /// <summary>
        /// Per-frame refresh; UpdateRemoveAdsUI runs before the completed check because it only
        /// matters on the result panel, which is shown after completion.
        /// </summary>
        void Update()
        {
            UpdateRemoveAdsUI();

            if (GameController.Instance.IsCompleted)
            {
                return;
            }

            // Any press counts as activity: it resets the idle timer and kills a running shake on
            // either hint button.
            if (Input.GetMouseButton(0))
            {
                playerIdleDuration = 0;
                buttonHint.transform.DOKill();
                panelHintButtonHint.transform.DOKill();
            }

            if (LevelController.Instance.Metadata != null)
            {
                // The slider shows ink left out of the level's total; e.g. total 200 and 50 used
                // gives value 150 and text "75%". Max(0, …) keeps overdraw from going negative.
                float totalInk = LevelController.Instance.Metadata.data.ink;
                float inkRemaining = Mathf.Max(0, totalInk - DrawController.Instance.InkUsed);
                ink.maxValue = totalInk;
                ink.value = inkRemaining;
                inkText.text = Mathf.RoundToInt((inkRemaining / totalInk) * 100) + "%";
            }
            // Each ink star icon is shown while its index is below the stars the current drawing
            // earns; with 2 earned, icons 0 and 1 show.
            int starReceived = LevelController.Instance.Flow.GetStarReceived();
            for (int i = 0; i < inkStars.Length; i++)
            {
                inkStars[i].gameObject.SetActive(i < starReceived);
            }

            long hints = Singleton<AppController>.Instance.Hints;
            // Texts are rewritten only when the hint count changes, which avoids a string
            // allocation every frame.
            if (lastHints != hints)
            {
                panelHintQuantityText.text = hintQuantityText.text = hints.ToString();
                lastHints = hints;
            }

            UpdateButtonHint();
            UpdatePanelHintAndSkip();

            // The countdown appears only in the last stretch of a running simulation, once
            // remaining time drops to the reset threshold; CeilToInt shows 2.3 seconds as "3".
            if (GameController.Instance.TimeRemaining <= GameController.Instance.SimulationMinResetDuration && LevelController.Instance.IsSimulated && !LevelController.Instance.IsFinished)
            {
                panelTimer.gameObject.SetActive(true);
                panelTimerText.text = Mathf.CeilToInt(GameController.Instance.TimeRemaining).ToString();
            }
            else
            {

                panelTimer.gameObject.SetActive(false);
            }

            // The idle shake runs only while no hint is on screen and the hand tutorial is hidden,
            // since both already point the player at the hint.
            if (!DrawController.Instance.IsHintShown && !GameController.Instance.IsCompleted && !tutorialHandHint.gameObject.activeSelf)
            {
                playerIdleDuration += Time.deltaTime;
                if (playerIdleDuration > 10)
                {
                    // Shakes whichever hint control the Initialize layout made visible: the panel
                    // button when the hint-and-skip panel is active, else the single button.
                    var button = buttonHint.transform;
                    if (panelHintButtonHint.gameObject.activeSelf)
                    {
                        button = panelHintButtonHint.transform;
                    }
                    // The IsTweening check keeps sequences from stacking while one is still
                    // playing.
                    if (!DOTween.IsTweening(button))
                    {

                        Sequence sequence = DOTween.Sequence();
                        sequence.Append(button.DOPunchRotation(Vector3.forward * -10, 0.1f, 10, 1));
                        sequence.Append(button.DOPunchRotation(Vector3.forward * 10, 0.1f, 10, 1));
                        sequence.Play();
                        // Taking 3 seconds off instead of zeroing repeats the shake about every 3
                        // seconds while idle; e.g. 10.02 drops to 7.02 and shakes again past 10.
                        playerIdleDuration -= 3;
                    }
                }
            }
            playtime += Time.deltaTime;
        }

        /// <summary>
        /// Chooses one hint-button variant by priority: free, then inventory (hints owned), then
        /// buy (hint mode 0), and video in every other case, so exactly one is active.
        /// </summary>
        private void UpdateButtonHint()
        {
            if (!buttonHint.gameObject.activeSelf)
            {
                return;
            }

            buttonHintFree.gameObject.SetActive(freeHint);
            buttonHintInventory.gameObject.SetActive(Singleton<AppController>.Instance.Hints > 0 && !buttonHintFree.gameObject.activeSelf);
            buttonHintBuy.gameObject.SetActive(RemoteVars.Get<int>("hint", "mode") == 0 && !buttonHintInventory.gameObject.activeSelf && !buttonHintFree.gameObject.activeSelf);
            buttonHintVideo.gameObject.SetActive(!buttonHintBuy.gameObject.activeSelf && !buttonHintInventory.gameObject.activeSelf && !buttonHintFree.gameObject.activeSelf);
            // The watch-ads button is forced enabled when no ad is needed (free or inventory
            // hint); its handling of that flag is outside this class.
            buttonHintWatchAds.forceEnabled = buttonHintFree.gameObject.activeSelf || buttonHintInventory.gameObject.activeSelf;
            if (tutorialHandHint.gameObject.activeSelf)
            {
                // The hand pointer follows the button each frame so it stays on it through layout
                // changes.
                tutorialHandHint.transform.position = buttonHint.transform.position;
            }
        }

        /// <summary>
        /// On the combined panel the owned quantity shows when hints exist and the level is not
        /// free, the coin price shows otherwise, and both hide on free levels.
        /// </summary>
        private void UpdatePanelHintAndSkip()
        {
            if (!panelHintAndSkip.gameObject.activeSelf)
            {
                return;
            }

            panelHintQuantity.gameObject.SetActive(Singleton<AppController>.Instance.Hints > 0 && !freeHint);
            panelHintPrice.gameObject.SetActive(!panelHintQuantity.gameObject.activeSelf && !freeHint);
            if (tutorialHandHint.gameObject.activeSelf)
            {
                tutorialHandHint.transform.position = panelHintButtonHint.transform.position;
            }
        }

        public override void OnCompleted() {
            StartCoroutine(ResultCoroutine());
        }

        /// <summary>
        /// Runs once per completion; input stays disabled across the waits except where a popup
        /// scene or the tutorial needs taps.
        /// </summary>
        private IEnumerator ResultCoroutine() {
            Singleton<AlbezaController>.Instance.DisableInput();

            if (!isUserPropertiesInitialized && Albeza.Tracker.IsReady)
            {
                Singleton<Albeza.Tracker>.Instance.UpdateUserProperties();
                isUserPropertiesInitialized = true;
                if (SwrveLauncher.IsSDKInitialized)
                {
                    SwrveComponent.Instance.SDK.SendQueuedEvents();
                }
            }

            long level = GameController.Instance.CurrentLevel;
            int levelStars = Singleton<AppController>.Instance.GetLevelStars(level);
            // Stars recorded are the best of this run and any earlier result, so replaying a level
            // never lowers its saved stars.
            int starReceived = LevelController.Instance.Flow.GetStarReceived();
            if (starReceived < levelStars) {
                starReceived = levelStars;
            }

            // Adds this session's playtime to the stored total for the level and returns the new
            // total.
            float totalPlaytime = Singleton<AppController>.Instance.IncrementLevelPlaytime("main", level, playtime);

            // Saved right away so progress is kept even if the player leaves during the ad offer
            // that follows.
            ApplyStarsToLevel(starReceived, totalPlaytime);

            bool isWatchedCompleteStars = false;

            int completeStarsMode = RemoteVars.Get<int>("ads", "complete_stars");
            // A level finished with exactly 2 stars can be raised to 3 by an ad when the remote
            // "complete_stars" mode is above 0; mode 1 offers the third star, other modes show an
            // answer preview.
            if (starReceived == 2 && levelStars <= 2 && completeStarsMode > 0)
            {
                bool isDone = false;
                yield return Wait.For(2);
                if (completeStarsMode == 1)
                {
                    SceneManager.LoadScene("CompleteStars", LoadSceneMode.Additive);
                    while (!SceneManager.GetSceneByName("CompleteStars").isLoaded)
                    {
                        yield return null;
                    }
                    // Input is re-enabled so the player can tap in the overlay scene; the callback
                    // sets isDone to end the wait below.
                    Singleton<AlbezaController>.Instance.EnableInput();
                    CompleteStarsController.Instance.SetCallback((watched) =>
                    {
                        if (watched)
                        {
                            isWatchedCompleteStars = true;
                            // Watching grants the third star, which is saved at once through
                            // ApplyStarsToLevel with the same playtime.
                            starReceived = 3;
                            ApplyStarsToLevel(starReceived, totalPlaytime);
                        }
                        isDone = true;
                    });
                }
                else
                {
                    SceneManager.LoadScene("PreviewAnswer", LoadSceneMode.Additive);
                    while (!SceneManager.GetSceneByName("PreviewAnswer").isLoaded)
                    {
                        yield return null;
                    }
                    Singleton<AlbezaController>.Instance.EnableInput();
                    PreviewAnswerController.Instance.SetCallback((watched) =>
                    {
                        // Only a "not watched" result sets isDone here; a watched result leaves
                        // the loop below waiting.
                        if (!watched)
                        {
                            isDone = true;
                        }
                    });
                }
                while (!isDone)
                {
                    yield return null;
                }
            }
            else
            {
                // With no ad offer there is a fixed 2-second pause with input blocked so the
                // completed drawing stays visible.
                Singleton<AlbezaController>.Instance.DisableInput();
                yield return Wait.For(2);
                Singleton<AlbezaController>.Instance.EnableInput();
            }

            // The free-prize tutorial applies only on level 1 while its pref is unset.
            bool isTutorialGacha = level == 1 && !SecurePrefs.GetBool("free_prize_tutorial");

            showRateUs = false;

            bool isPanelFadeDone = false;
            bool isCaptureDone = false;

            // Cleanup runs under the fade: hints are cleared before the thumbnail is taken, so the
            // saved preview shows only the player's drawing.
            PanelFade.Show(() =>
            {
                isPanelFadeDone = true;
                DrawController.Instance.ClearHints();
                // Levels with no thumbnail prefix skip capture, and the capture flag is set at
                // once so the wait below can end.
                if (!string.IsNullOrEmpty(LevelController.Instance.ThumbnailPrefix))
                {
                    ThumbnailCapturer.Instance.Capture((texture) =>
                    {
                        Singleton<AppController>.Instance.SaveLevelPreview(level, texture, LevelController.Instance.ThumbnailPrefix);
                        isCaptureDone = true;
                    });
                }
                else
                {
                    isCaptureDone = true;
                }
            });

            // Both the fade and the async capture must finish before the panels swap.
            while (!isPanelFadeDone || !isCaptureDone)
            {
                yield return null;
            }

            PanelFade.Hide();

            // During the gacha tutorial input stays blocked until the prize button's intro
            // animation finishes.
            if (isTutorialGacha)
            {
                Singleton<AlbezaController>.Instance.DisableInput();
            }

            panelGame.gameObject.SetActive(false);
            panelResult.gameObject.SetActive(true);
            Singleton<AppController>.Instance.ClearSpawnedObjects();
            DrawController.Instance.ClearLines();
            
            // The level object is deactivated so it stops running behind the result panel.
            LevelController.Instance.gameObject.SetActive(false);

            // Only the gacha button serves as the free-prize button here, and it shows only for
            // the tutorial case.
            RectTransform buttonFreePrize = buttonGacha;
            buttonFreePrize.gameObject.SetActive(isTutorialGacha);
            buttonRateUs.gameObject.SetActive(false);
            // Everything that animates in starts at zero scale or zero alpha so the tweens below
            // grow it from nothing.
            buttonFreePrize.transform.localScale = Vector3.zero;
            buttonRateUs.transform.localScale = Vector3.zero;
            buttonNextLevel.transform.localScale = Vector3.zero;
            for (int i = 0; i < animatedTransforms.Length; i++)
            {
                animatedTransforms[i].transform.localScale = Vector3.zero;
            }
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].alpha = 0;
            }
            ribbonCompleted.alpha = 0;
            yield return Wait.For(0.3f);

            // The display uses the stars drawn in this run, not the saved best, unless the ad was
            // watched, which shows 3.
            starReceived = LevelController.Instance.Flow.GetStarReceived();
            if (isWatchedCompleteStars)
            {
                starReceived = 3;
            }
            // Stars appear 0.2 seconds apart; stars, starEffects and confetti are all indexed by
            // i, so each needs at least as many entries as stars shown.
            for (int i = 0; i < starReceived; i++)
            {
                // j is a per-iteration copy so each completion callback turns on its own confetti
                // instead of the value i holds later.
                int j = i;
                // Each star starts at double size and shrinks to normal over 0.3 seconds, landing
                // with confetti and a haptic pulse.
                stars[i].transform.localScale = Vector2.one * 2;
                stars[i].alpha = 1;
                stars[i].transform.DOScale(1, 0.3f).OnComplete(() =>
                {
                    confetti[j].SetActive(true);
                    Singleton<AlbezaController>.Instance.TriggerTaptic(2);
                });
                starEffects[i].SetActive(true);
                AudioManager.Instance.Play(soundStar);
                yield return Wait.For(0.2f);
            }

            {
                // The ribbon's designed scale is saved first so it can zoom from 3x back to that
                // scale, not to 1.
                float s = ribbonCompleted.transform.localScale.x;
                ribbonCompleted.transform.localScale = Vector2.one * 3;
                ribbonCompleted.transform.DOScale(s, 0.3f).SetEase(Ease.InQuad).OnComplete(() =>
                {
                    // The last confetti entry belongs to the ribbon, after the per-star ones.
                    confetti[confetti.Length - 1].SetActive(true);
                    Singleton<AlbezaController>.Instance.TriggerTaptic(2);
                });
                ribbonCompleted.DOFade(1, 0.2f);
                yield return Wait.For(0.1f);
                AudioManager.Instance.Play(soundComplete);
            }

            yield return Wait.For(0.9f);

            if (buttonFreePrize.gameObject.activeSelf)
            {
                // After popping in, the prize button keeps wiggling every second (loops of -1
                // repeat with no end) to draw attention.
                buttonFreePrize.DOScale(1, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    Sequence sequence = DOTween.Sequence();
                    sequence.AppendInterval(1);
                    sequence.Append(buttonFreePrize.transform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10, 1));
                    sequence.Append(buttonFreePrize.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10, 1));
                    sequence.SetLoops(-1);
                    sequence.Play();

                    if (isTutorialGacha)
                    {
                        Sequence tutorialSequence = DOTween.Sequence();
                        tutorialSequence.AppendInterval(0.5f);
                        // Half a second after the button appears, input is restored and the
                        // tutorial overlay fades from clear to 90% opaque black.
                        tutorialSequence.Play().OnComplete(() =>
                        {
                            Singleton<AlbezaController>.Instance.EnableInput();
                            tutorialGacha.gameObject.SetActive(true);
                            Image tutorialImage = tutorialGacha.GetComponent<Image>();
                            tutorialImage.color = new Color(0, 0, 0, 0);
                            tutorialImage.DOColor(new Color(0, 0, 0, 0.9f), 0.3f);
                        });
                    }
                });

                yield return Wait.For(1);
            }

            buttonNextLevel.DOScale(1, 0.3f).SetEase(Ease.OutBack);
            yield return Wait.For(0.1f);

            // Called here so the cross-promo panel and button layout are set before the animated
            // panels are scaled in.
            UpdateRemoveAdsUI();

            for (int i = 0; i < animatedTransforms.Length; i++)
            {
                // The cross-promo panel snaps to full scale whether or not it is active; other
                // entries are tweened only when active, and inactive ones stay at zero scale.
                if (animatedTransforms[i].gameObject == panelCrossPromo.gameObject) {
                    RectTransform panel = animatedTransforms[i];
                    panel.transform.localScale = Vector3.one;
                    yield return Wait.For(0.1f);
                } else if (animatedTransforms[i].gameObject.activeSelf) {
                    animatedTransforms[i].DOScale(1, 0.3f).SetEase(Ease.OutBack);
                    yield return Wait.For(0.1f);
                }
            }
        }

        /// <summary>
        /// Lays out the result panel for the ad state every frame; it does nothing until the result
        /// panel is shown.
        /// </summary>
        public void UpdateRemoveAdsUI()
        {
            if (!panelResult.gameObject.activeSelf)
            {
                return;
            }

            // With ads removed the cross-promo panel is hidden and the buttons are centred with a
            // constraint count of 10.
            if (AlbezaController.Instance.HasRemoveAds)
            {
                panelCrossPromo.gameObject.SetActive(false);
                panelButtons.anchoredPosition = new Vector2(0, panelButtons.anchoredPosition.y);
                panelButtonsGrid.constraintCount = 10;
            }
            else
            {
                // The cross-promo panel hides during a fade, while any extra additive scene is
                // open (more than 2 loaded scenes), or while the gacha tutorial overlay is up, and
                // shows again once none of these hold.
                if (panelCrossPromo.gameObject.activeSelf && (Singleton<PanelFade>.Instance.isFading || SceneManager.sceneCount > 2 || tutorialGacha.gameObject.activeSelf))
                {
                    panelCrossPromo.gameObject.SetActive(false);
                }
                if (!panelCrossPromo.gameObject.activeSelf && !Singleton<PanelFade>.Instance.isFading && SceneManager.sceneCount == 2 && !tutorialGacha.gameObject.activeSelf)
                {
                    panelCrossPromo.gameObject.SetActive(true);
                }
                // With ads on, the buttons shift right by 271 units to make room for the promo
                // panel, and the grid constraint count drops to 2.
                panelButtons.anchoredPosition = new Vector2(271, panelButtons.anchoredPosition.y);
                panelButtonsGrid.constraintCount = 2;
            }
        }

        /// <summary>
        /// Pays for a hint by the first source that applies: free level, owned hints (one spent),
        /// coins when hint mode is 0, or a rewarded ad.
        /// </summary>
        public void ShowHint()
        {
            // A hint already on screen can't be shown again, except in skip mode 2 where the hint
            // action skips the level.
            if (DrawController.Instance.IsHintShown && RemoteVars.Get<int>("skip", "mode") != 2)
            {
                (new MNPopup(Localization.GetText("hint"), Localization.GetText("no_hint"))).AddAction(Localization.GetText("ok"), delegate { }).Show();
                return;
            }
            if (LevelController.Instance.Metadata != null)
            {
                if (freeHint)
                {
                    ShowHintInternal(0);
                }
                else if (Singleton<AppController>.Instance.Hints > 0)
                {
                    Singleton<AppController>.Instance.AddHints(-1, "main");
                    ShowHintInternal(0);
                }
                else
                {
                    int hintMode = RemoteVars.Get<int>("hint", "mode");
                    if (hintMode == 0)
                    {
                        // The price comes from remote config; too few coins opens the shop and
                        // gives no hint.
                        int hintPrice = RemoteVars.Get<int>("hint", "price");
                        if (Singleton<AppController>.Instance.Coins >= hintPrice)
                        {
                            Singleton<AppController>.Instance.AddCoins(-hintPrice, "hint");
                            ShowHintInternal(hintPrice);
                        }
                        else
                        {
                            Singleton<AppController>.Instance.OpenShop();
                        }
                    }
                    else
                    {
                        // Push and watch counters are stored separately; the watch counter only
                        // goes up if the ad callback runs.
                        SecurePrefs.AddLong("tracker_hint_push", 1);
                        Singleton<AppController>.Instance.ShowRewardedAd(() =>
                        {
                            ShowHintInternal(0);
                            SecurePrefs.AddLong("tracker_hint_watch", 1);
                        }, "game");
                    }
                }
            }
            else
            {
                (new MNPopup(Localization.GetText("error"), Localization.GetText("unknown_error"))).AddAction(Localization.GetText("ok"), delegate { }).Show();
            }
        }
        
        /// <summary>
        /// The price is passed only for logging: 0 for free, inventory and ad hints, the coin price
        /// for purchases.
        /// </summary>
        private void ShowHintInternal(int price)
        {
            LogHintEvent(price);
            // In skip mode 2 the hint action completes the level with 3 stars and moves on instead
            // of drawing a hint.
            if (RemoteVars.Get<int>("skip", "mode") == 2) {
                SkipLevelInternal();
            } else {
                DrawController.Instance.Hint();
                // Using a hint hides the hand tutorial that pointed at the hint button.
                tutorialHandHint.gameObject.SetActive(false);
            }
        }

        private void LogHintEvent(int price)
        {
            Singleton<Albeza.Tracker>.Instance.Log("player.useHint", new Dictionary<string, object>[] { Albeza.Tracker.PayloadBasic(), AppController.PayloadHint(price) });
        }

        /// <summary>
        /// Records the result and picks what to play next: the next level if its chapter is
        /// unlocked, or the final level again when this one is the last.
        /// </summary>
        public void ApplyStarsToLevel(int stars, float totalPlaytime)
        {
            long level = GameController.Instance.CurrentLevel;
            Singleton<AppController>.Instance.CompleteLevel(level, stars, totalPlaytime);

            if (level >= Singleton<AppController>.Instance.LevelCount)
            {
                // LevelCount is also the last level number, since levels are compared and chosen
                // against it directly.
                Singleton<AppController>.Instance.ChooseLevel(Singleton<AppController>.Instance.LevelCount);
            }
            else
            {
                int chapter = Singleton<AppController>.Instance.GetLevelChapter(level + 1);
                if (Singleton<AppController>.Instance.IsChapterUnlocked(chapter))
                {
                    Singleton<AppController>.Instance.ChooseLevel(level + 1);
                }
            }

            Singleton<AlbezaController>.Instance.SaveProgress();

            // Shows total stars out of the maximum; e.g. 45 stars over 100 levels reads "45/300".
            starsText.text = Singleton<AppController>.Instance.CurrentStars.ToString() + "/" + Singleton<AppController>.Instance.LevelCount * 3;

            // Completing a level ends the retry streak that triggers the hand hint.
            ResetRetryCounter();
        }

        private IEnumerator ShowTutorialChallenges()
        {
            SceneManager.LoadScene("TutorialChallenges", LoadSceneMode.Additive);
            // Polls until the tutorial scene's controller exists, since its Instance is not
            // available on the frame the load starts.
            while (TutorialChallengesController.Instance == null)
            {
                yield return null;
            }
            TutorialChallengesController.Instance.onSkip.AddListener(() =>
            {
                // Skipping the tutorial calls NextLevel again; hasShownTutorialChallenges is true
                // by then, so the normal next-level path runs.
                NextLevel();
            });
        }

        public void NextLevel()
        {
            long level = GameController.Instance.CurrentLevel;
            // The challenges tutorial appears once, on the level just before the remote challenge
            // minimum; e.g. a minimum of 10 shows it after level 9.
            if (level == RemoteVars.Get<int>("ui", "challenge_min_level") - 1 && !hasShownTutorialChallenges && Singleton<AppController>.Instance.IsChallengeEnabled)
            {
                StartCoroutine(ShowTutorialChallenges());
                SecurePrefs.SetBool("tutorial_challenges", true);
                hasShownTutorialChallenges = true;
            }
            else
            {
                // A locked next chapter shows a popup with the stars still needed, and its OK
                // button goes to level select.
                int chapter = Singleton<AppController>.Instance.GetLevelChapter(level + 1);
                if (!Singleton<AppController>.Instance.IsChapterUnlocked(chapter))
                {
                    (new MNPopup(Localization.GetText("not_enough_stars"), Localization.GetText("collect_stars_to_unlock", new Dictionary<string, string> { { "0", Singleton<AppController>.Instance.GetStarsNeededInChapter(chapter).ToString() } }))).AddAction(Localization.GetText("ok"), delegate { ChooseLevels(); }).Show();
                }
                else
                {
                    // Interstitials start from the remote minimum level, before either route
                    // below.
                    if (level >= RemoteVars.Get<int>("interstitial", "min_level"))
                    {
                        Singleton<AppController>.Instance.ShowInterstitialAd();
                    }
                    if (level >= Singleton<AppController>.Instance.LevelCount)
                    {
                        Singleton<AppController>.Instance.ChooseLevel(Singleton<AppController>.Instance.LevelCount);
                        ChooseLevels();
                    }
                    else
                    {
                        Singleton<AlbezaController>.Instance.DisableInput();
                        PanelFade.Show(() =>
                        {
                            Singleton<AlbezaController>.Instance.EnableInput();
                            Singleton<AppController>.Instance.ClearSpawnedObjects();
                            GameController.showHintOnRetry = false;
                            // The Game scene is reloaded additively for the level chosen by
                            // ApplyStarsToLevel, which CurrentLevel now holds.
                            SceneManager.UnloadSceneAsync("Game");
                            GameController.SetGameInfo("main", Singleton<AppController>.Instance.CurrentLevel);
                            SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fades out, then swaps the Game scene for the Levels scene, blocking input until the fade
        /// callback runs.
        /// </summary>
        public void ChooseLevels()
        {
            Singleton<AlbezaController>.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();
                Singleton<AppController>.Instance.ClearSpawnedObjects();
                SceneManager.UnloadSceneAsync("Game");
                SceneManager.LoadScene("Levels", LoadSceneMode.Additive);
            });
        }

        public void ShowRateUs()
        {
        }

        public override void Home()
        {
            base.Home();
        }

        public void Shop()
        {
            Singleton<AppController>.Instance.OpenShop();
        }

        public void Cosmetic()
        {
            Singleton<AppController>.Instance.OpenCosmetic();
            SecurePrefs.AddLong("tracker_collection_push", 1);
        }

        /// <summary>
        /// Logs the retry with the updated playtime and bumps retryCount before reloading, so the
        /// next Initialize can show the hand hint.
        /// </summary>
        public override void Retry()
        {
            // Two ad requests are made before the retry, each with an id and a label string.
            YAdsController.ShowFullVideo(3, "重新开始全屏视频");
            YAdsController.ShowInsert(2, "重新开始插屏");

            Singleton<Albeza.Tracker>.Instance.Log("player.retryLevel", new Dictionary<string, object>[] { Albeza.Tracker.PayloadBasic(), AppController.PayloadLevel(0, Singleton<AppController>.Instance.IncrementLevelPlaytime(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel, playtime)), AppController.PayloadRetryLevel() });
            retryCount++;
            base.Retry();
        }

        /// <summary>
        /// Counts a push for the prize type, then on a completed rewarded ad grants that cosmetic
        /// for a limited time and equips it.
        /// </summary>
        public void GetFreePrize()
        {
            switch (freePrizeType)
            {
                case Cosmetics.Type.Water:
                    SecurePrefs.AddLong("tracker_water_prize_push", 1);
                    break;
                case Cosmetics.Type.Glass:
                    SecurePrefs.AddLong("tracker_glass_prize_push", 1);
                    break;
                case Cosmetics.Type.Pencil:
                    SecurePrefs.AddLong("tracker_pencil_prize_push", 1);
                    break;
            }
            Singleton<AppController>.Instance.ShowRewardedAd(() =>
            {
                MNPopup prizePopup = null;

                // Duration is in seconds and at least 1; the popup shows whole hours by integer
                // division, so 7200 shows 2 and 1800 shows 0.
                int prizeDuration = Mathf.Max(1, RemoteVars.Get<int>("ads", "free_prize_duration"));
                int prizeHour = prizeDuration / 3600;

                switch (freePrizeType)
                {
                    case Cosmetics.Type.Water:
                        prizePopup = new MNPopup(Localization.GetText("reward"), Localization.GetText("free_prize_water", new Dictionary<string, string> { { "0", prizeHour.ToString() } }));
                        buttonFreeWater.gameObject.SetActive(false);
                        SecurePrefs.AddLong("tracker_water_prize_watch", 1);
                        break;
                    case Cosmetics.Type.Glass:
                        prizePopup = new MNPopup(Localization.GetText("reward"), Localization.GetText("free_prize_glass", new Dictionary<string, string> { { "0", prizeHour.ToString() } }));
                        buttonFreeGlass.gameObject.SetActive(false);
                        SecurePrefs.AddLong("tracker_glass_prize_watch", 1);
                        break;
                    case Cosmetics.Type.Pencil:
                        prizePopup = new MNPopup(Localization.GetText("reward"), Localization.GetText("free_prize_pencil", new Dictionary<string, string> { { "0", prizeHour.ToString() } }));
                        buttonFreePencil.gameObject.SetActive(false);
                        SecurePrefs.AddLong("tracker_pencil_prize_watch", 1);
                        break;
                }

                // The timed item is unlocked and equipped before saving, so the reward survives a
                // restart.
                Cosmetics.UnlockItem(freePrizeType, freePrizeId, prizeDuration);
                Cosmetics.UseItem(freePrizeType, freePrizeId);
                Singleton<AlbezaController>.Instance.SaveProgress();

                prizePopup.AddAction(Localization.GetText("ok"), delegate { });
                prizePopup.Show();
            }, "result_free_prize");
        }

        /// <summary>
        /// Skipping needs a rewarded ad; only a completed ad runs the skip and counts a watch.
        /// </summary>
        public void SkipLevel()
        {
            SecurePrefs.AddLong("tracker_skip_level_push", 1);
            Singleton<AppController>.Instance.ShowRewardedAd(() =>
            {
                SkipLevelInternal();
                SecurePrefs.AddLong("tracker_skip_level_watch", 1);
            }, "skip_level");
        }

        /// <summary>
        /// Skipping counts as a 3-star completion with this session's playtime added, then advances
        /// exactly like NextLevel.
        /// </summary>
        public void SkipLevelInternal() {
            float totalPlaytime = Singleton<AppController>.Instance.IncrementLevelPlaytime("main", GameController.Instance.CurrentLevel, playtime);
            ApplyStarsToLevel(3, totalPlaytime);
            NextLevel();
        }

        /// <summary>
        /// Ends the free-prize tutorial: opens a new gacha, hides the dark overlay and logs the
        /// tutorial step.
        /// </summary>
        public virtual void GachaTutorial()
        {
            Singleton<AppController>.Instance.NewGacha();
            tutorialGacha.gameObject.SetActive(false);
            Singleton<Albeza.Tracker>.Instance.Log("player.tutorial.freePrize", new Dictionary<string, object>[] { Albeza.Tracker.PayloadBasic() });
        }
    }
}
