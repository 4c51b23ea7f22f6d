/*
 * Runs the capsule-machine prize screen in the "GachaBall" scene. Start fades the canvas in and
 * drops the box into place. GetGacha picks the reward up front, then starts a coroutine that
 * shakes the box, jiggles the balls, rolls out a capsule and grants coins or hints. The chosen
 * reward and the double-up flag persist for RollAgain, which after a rewarded ad either asks
 * AppController for a new ball or pays the same reward once more. Escape closes the scene only
 * after the coroutine clears isSpinning.
 */
using System.Collections;
using System.Collections.Generic;
using Five;
using Water;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Water
{
    public class GachaBallController : SceneSingleton<GachaBallController>
    {
        /// <summary>
        /// Intro tween built in Start. The coroutine completes it first, so a quick press does not
        /// leave the box or the Get button mid-animation.
        /// </summary>
        private Sequence sequence;

        private Coroutine gachaCoroutine;

        private Reward reward;

        /// <summary>
        /// Read from remote config in Start. Once a double-up has been paid it is cleared, so a
        /// further ad takes the new-ball path.
        /// </summary>
        private bool isDoubleUp;
        /// <summary>
        /// Set true in Start and cleared only at the end of GetGachaCoroutine, which keeps Escape
        /// from closing the scene during the intro or the roll.
        /// </summary>
        private bool isSpinning;

        public CanvasGroup canvasGroup;
        public Button buttonGet;
        public Button buttonRollAgain;
        public Button buttonDoubleUp;
        public Button buttonSkip;
        public RectTransform gachaBox;
        public RectTransform[] gachaBalls;
        public RectTransform gachaBallStartPos;
        public RectTransform gachaBallEndPos;
        public RectTransform rewardedGachaBall;
        public Image rewardedGachaBallImage;
        public Sprite[] gachaBallSprites;
        public RectTransform ballParent;

        private IEnumerator Start()
        {
            Vector2 originalPos = gachaBox.anchoredPosition;
            // Raises the box by half its own height so the later tween to originalPos drops it
            // with a bounce. For example, a 400-unit-tall box starts 200 units above its place.
            gachaBox.anchoredPosition = new Vector2(gachaBox.anchoredPosition.x, gachaBox.anchoredPosition.y + gachaBox.rect.size.y / 2f);

            buttonGet.transform.localScale = Vector3.zero;
            gachaBox.transform.localScale = Vector3.zero;
            buttonRollAgain.gameObject.SetActive(false);
            buttonDoubleUp.gameObject.SetActive(false);
            buttonSkip.gameObject.SetActive(false);
            buttonSkip.transform.localScale = Vector3.zero;

            isDoubleUp = RemoteVars.Get<int>("ads", "double_up") == 1;
            isSpinning = true;

            canvasGroup.alpha = 0f;
            canvasGroup.DOFade(1f, .2f);
            // Polls the fade and starts the drop once alpha passes 0.9, slightly before the 0.2 s
            // fade ends.
            while (canvasGroup.alpha < .9f)
                yield return null;

            sequence = DOTween.Sequence();
            // This zero-duration scale undoes the zero scale set above at the moment the drop
            // begins.
            sequence.Insert(0f, gachaBox.transform.DOScale(1f, 0f));
            sequence.Insert(0f, gachaBox.DOAnchorPos(originalPos, .5f).SetEase(Ease.OutBounce, 1f));

            sequence.Insert(.25f, buttonGet.transform.DOScale(1f, .33f).SetEase(Ease.OutBack));
        }

        public void GetGacha()
        {
            // Stopping a running coroutine lets a repeated press restart the roll instead of
            // running two at once.
            if (gachaCoroutine != null)
                StopCoroutine(gachaCoroutine);

            // Two seven-entry tables, chosen by the remote prize type. Each entry sets either
            // coins or hints, never both.
            Reward[] rewards = new Reward[7];
            if (RemoteVars.Get<int>("free_prize", "prize_type") == 1)
            {
                rewards[0] = new Reward() { coins = 5 };
                rewards[1] = new Reward() { coins = 50 };
                rewards[2] = new Reward() { coins = 100 };
                rewards[3] = new Reward() { coins = 90 };
                rewards[4] = new Reward() { coins = 20 };
                rewards[5] = new Reward() { hints = 1 };
                rewards[6] = new Reward() { coins = 30 };
            }
            else
            {
                rewards[0] = new Reward() { coins = 25 };
                rewards[1] = new Reward() { coins = 50 };
                rewards[2] = new Reward() { coins = 100 };
                rewards[3] = new Reward() { coins = 150 };
                rewards[4] = new Reward() { coins = 250 };
                rewards[5] = new Reward() { hints = 1 };
                rewards[6] = new Reward() { hints = 3 };
            }
            // Integer Random.Range excludes the upper bound, so each of the seven entries (indices
            // 0 to 6) is equally likely. The reward is fixed here, before any animation plays.
            reward = rewards[Random.Range(0, rewards.Length)];

            gachaCoroutine = StartCoroutine(GetGachaCoroutine());
        }

        private IEnumerator GetGachaCoroutine()
        {
            // Input stays disabled until the reward has been granted further down.
            Albeza.AlbezaController.Instance.DisableInput();

            if (this.sequence != null)
                this.sequence.Complete();

            for (int i = 0; i < gachaBalls.Length; i++)
            {
                gachaBalls[i].SetParent(ballParent);
            }

            buttonGet.transform.DOKill();
            buttonSkip.transform.DOKill();

            buttonGet.transform.DOScale(0f, .33f).SetEase(Ease.InBack);
            buttonSkip.transform.DOScale(0f, .33f).SetEase(Ease.InBack);

            Sequence shakeSequence = DOTween.Sequence();
            // Four left-right swings, each with a random 5–10° angle and 0.05–0.075 s per half,
            // then a return to zero. That gives about 0.45–0.65 s of shaking.
            for (int i = 0; i < 4; i++)
            {
                float angle = Random.Range(5f, 10f);
                float time = Random.Range(.05f, .075f);
                
                shakeSequence.Append(gachaBox.DORotate(new Vector3(0f, 0f, angle), time));
                shakeSequence.Append(gachaBox.DORotate(new Vector3(0f, 0f, -angle), time));
            }
            shakeSequence.Append(gachaBox.DORotate(Vector3.zero, .05f));

            // The jiggle size comes from the first ball's height. A 100-unit ball gives width 25
            // and halfWidth 12.5, so each punch moves a ball up to 12.5 sideways and up to 100
            // upward.
            float width = gachaBalls[0].rect.size.y / 4f;
            float halfWidth = width / 2f;
            float delay = .15f;

            // Resting positions are recorded so the final pass can put each ball back at its
            // original height.
            Vector2[] anchoredPositions = new Vector2[gachaBalls.Length];
            for (int i = 0; i < gachaBalls.Length; i++)
            {
                anchoredPositions[i] = gachaBalls[i].anchoredPosition;
            }

            Sequence sequence = DOTween.Sequence();
            int count = 5;
            // Six passes spaced 0.15 s apart. Passes 0–4 punch and rotate each ball; the sixth, at
            // 0.75 s, moves each ball's y back to its recorded value in 0.1 s.
            for (int i = 0; i < count + 1; i++)
            {
                for (int j = 0; j < gachaBalls.Length; j++)
                {
                    RectTransform gachaBall = gachaBalls[j];

                    float directionMultiplier = Random.Range(-1f, 1f);
                    // The 0 to 1 range never goes negative, so the vertical punch is always upward
                    // or zero. directionMultiplier picks the side and the tilt direction together.
                    float ySign = Random.Range(0f, 1f);
                    float multiplierX = Random.Range(halfWidth, width);
                    float multiplierY = Random.Range(halfWidth, width);
                    if (i < count)
                    {
                        sequence.Insert(i * delay, gachaBall.DOPunchAnchorPos(new Vector2(directionMultiplier * multiplierX / 2f, ySign * multiplierY * 4f), .2f));
                        sequence.Insert(i * delay, gachaBall.DORotate(new Vector3(0f, 0f, directionMultiplier * multiplierX * 2f), .2f));
                    }
                    else
                    {
                        sequence.Insert(i * delay, gachaBall.DOAnchorPosY(anchoredPositions[j].y, .1f).SetEase(Ease.Linear));
                    }
                }
            }
            // The OnComplete callback sets the flag, which is polled each frame. It is reset
            // afterward so the capsule tween below can reuse it.
            bool isComplete = false;
            sequence.OnComplete(() => isComplete = true);
            while (!isComplete)
                yield return null;
            isComplete = false;
            
            yield return Wait.For(.25f);

            rewardedGachaBall.anchoredPosition = gachaBallStartPos.anchoredPosition;
            rewardedGachaBallImage.gameObject.SetActive(true);
            int spriteIndex = Random.Range(0, gachaBallSprites.Length);
            rewardedGachaBallImage.sprite = gachaBallSprites[spriteIndex]; 
            // The capsule travels from the start marker to the end marker in 0.75 s with a bounce.
            // Its sprite is picked at random and has no link to the reward.
            rewardedGachaBall.DOAnchorPos(gachaBallEndPos.anchoredPosition, .75f).SetEase(Ease.OutBounce, 0f).OnComplete(() => isComplete = true);
            while (!isComplete)
                yield return null;

            yield return Wait.For(.5f);

            rewardedGachaBallImage.gameObject.SetActive(false);

            if (reward.coins > 0)
            {
                // The stored reward is overwritten with the multiplied amount, so a double-up in
                // RollAgain pays this same figure again. For example, 50 coins at multiplier 1.5
                // rounds to 75. Hints are not multiplied.
                reward.coins = Mathf.RoundToInt(reward.coins * AppController.Instance.CoinMultiplier);
                AppController.Instance.AddCoins(reward.coins, "spin");
                CurrencyEffectController.Instance.SpawnCoins(reward.coins, rewardedGachaBallImage.transform.position, PanelCoins.Instance);
            }

            if (reward.hints > 0)
            {
                AppController.Instance.AddHints(reward.hints, "spin");
                CurrencyEffectController.Instance.SpawnHints(reward.hints, rewardedGachaBallImage.transform.position, PanelHints.Instance);
            }

            // Input returns once the prize is paid, but the Skip button and Escape become
            // available only after a further one-second wait.
            Albeza.AlbezaController.Instance.EnableInput();
            
            yield return Wait.For(1f);

            buttonSkip.gameObject.SetActive(true);
            buttonSkip.transform.DOScale(1f, .2f).SetEase(Ease.OutBack);

            isSpinning = false;
        }

        public void RollAgain()
        {
            SecurePrefs.AddLong("tracker_gacha_again_push", 1);

            // The press counter above counts requests. Everything inside the callback, including
            // the watch counter, runs only when ShowRewardedAd invokes it.
            AppController.Instance.ShowRewardedAd(() => 
            {
                buttonDoubleUp.gameObject.SetActive(false);
                // Without double-up, AppController starts a fresh gacha ball. With it, the
                // already-multiplied reward is paid a second time and the flag is cleared, so the
                // next ad gives a new ball.
                if (!isDoubleUp)
                {
                    AppController.Instance.NewGachaBall();
                }
                else
                {
                    if (reward.coins > 0)
                    {
                        AppController.Instance.AddCoins(reward.coins, "spin");
                        CurrencyEffectController.Instance.SpawnCoins(reward.coins, rewardedGachaBallImage.transform.position, PanelCoins.Instance);
                    }

                    if (reward.hints > 0)
                    {
                        AppController.Instance.AddHints(reward.hints, "spin");
                        CurrencyEffectController.Instance.SpawnHints(reward.hints, rewardedGachaBallImage.transform.position, PanelHints.Instance);
                    }

                    isDoubleUp = false;
                }

                SecurePrefs.AddLong("tracker_gacha_again_watch", 1);
            }, "spin_again_gacha_ball");
        }

        public void Skip()
        {
            Albeza.AlbezaController.Instance.DisableInput();
            // Input is blocked during the 0.2 s fade-out and re-enabled just before the scene
            // unloads.
            canvasGroup.DOFade(0f, .2f).OnComplete(() => 
            {
                    Albeza.AlbezaController.Instance.EnableInput();

                SceneManager.UnloadSceneAsync("GachaBall");
            });
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape) && !isSpinning)
                Skip();
        }

        /// <summary>
        /// A plain value pair. In every table entry exactly one field is non-zero.
        /// </summary>
        private struct Reward
        {
            public int coins;
            public int hints;
        }
    }
}
