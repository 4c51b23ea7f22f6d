/*
 * Runs the seven-segment prize wheel in the "Gacha" scene. Start gives the wheel a random offset.
 * Spin blocks input and starts a coroutine that tweens the wheel through several turns, works out
 * the landed segment and its prize from the same angles, and pays once the tween ends. The amounts
 * stay in fields so SpinAgain can pay them a second time after a rewarded ad when double-up is on.
 * On the first play, a tutorial forces the landing segment from remote config.
 */
using System.Collections;
using System.Collections.Generic;
using Five;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Water
{
    public class GachaController : MonoBehaviour
    {
        /// <summary>
        /// Whole degrees from 0 to 359, since integer Random.Range excludes the upper bound. The
        /// wheel is turned back by this amount, and the value feeds both the index calculation and
        /// the tutorial correction.
        /// </summary>
        private float startRotation;

        private bool isDoubleUp;

        private int coins;
        private int hints;

        private bool isSpinning;

        public RectTransform wheel;
        public Button buttonSpin;
        public Button buttonSpinAgain;
        public Button buttonDoubleUp;
        public Button buttonSkip;

        [Header("Sounds")]
        public AudioClip soundSpin;

        private void Start()
        {
            startRotation = Random.Range(0, 360);
            wheel.rotation = Quaternion.Euler(0, 0, -startRotation);
            buttonSpinAgain.gameObject.SetActive(false);
            buttonDoubleUp.gameObject.SetActive(false);
            buttonSkip.gameObject.SetActive(false);
            buttonSkip.transform.localScale = Vector3.zero;

            isDoubleUp = RemoteVars.Get<int>("ads", "double_up") == 1;
            isSpinning = true;
        }

        public void Spin()
        {
            Albeza.AlbezaController.Instance.DisableInput();
            
            StartCoroutine(SpinCoroutine());
        }

        public void SpinAgain()
        {
            SecurePrefs.AddLong("tracker_spinwheel_again_push", 1);

            AppController.Instance.ShowRewardedAd(() => 
            {
                buttonDoubleUp.gameObject.SetActive(false);
                // Without double-up, a new wheel is requested. Otherwise the stored,
                // already-multiplied prize is paid again and the flag cleared, so later ads take
                // the new-wheel path.
                if (!isDoubleUp)
                {
                    AppController.Instance.NewGacha();
                }
                else
                {
                    if (hints > 0)
                    {
                        AppController.Instance.AddHints(hints, "spin");
                        CurrencyEffectController.Instance.SpawnHints(hints, wheel.transform.position, PanelHints.Instance);
                    }

                    if (coins > 0)
                    {
                        AppController.Instance.AddCoins(coins, "spin");
                        CurrencyEffectController.Instance.SpawnCoins(coins, wheel.transform.position, PanelCoins.Instance);
                    }

                    isDoubleUp = false;
                }

                SecurePrefs.AddLong("tracker_spinwheel_again_watch", 1);
            }, "spin_again");
        }

        private IEnumerator SpinCoroutine()
        {
            yield return Wait.For(.3f);

            // Finishes any running tween on the button before shrinking it.
            buttonSpin.transform.DOComplete();
            buttonSpin.transform.DOScale(0f, .2f);

            float tickTime = 0;
            float lastRotation = wheel.transform.eulerAngles.z;

            float newRotationDegree = Random.Range(0f, 360f);
            // Gives 8 or 9 full turns plus a random remainder. The value is negative, so the
            // relative rotation below runs in the negative z direction.
            float rotation = -(Random.Range(8, 10) * 360 + newRotationDegree);

            bool isTutorial = !SecurePrefs.GetBool("free_prize_tutorial");
            int tutorialIndex = RemoteVars.Get<int>("tutorial_free_prize", "prize_index");

            if (isTutorial)
            {
                // C# % keeps the sign. For rotation -(9·360+100) = -3340 the remainder is -100, so
                // rotation becomes -3240 (whole turns only) and newRotationDegree drops to 0.
                float remainigRotation = rotation % 360;
                rotation -= remainigRotation;
                newRotationDegree += remainigRotation;

                float tutorialAngle = 0;
                switch (tutorialIndex)
                {
                    case 0: tutorialAngle = Random.Range(10f, 40f); break;
                    case 1: tutorialAngle = Random.Range(60f, 90f); break;
                    case 2: tutorialAngle = Random.Range(110f, 140f); break;
                    case 3: tutorialAngle = Random.Range(160f, 190f); break;
                    case 4: tutorialAngle = Random.Range(210f, 240f); break;
                    case 5: tutorialAngle = -Random.Range(60f, 90f); break;
                    case 6: tutorialAngle = -Random.Range(10f, 40f); break;
                    default: tutorialAngle = Random.Range(110f, 140f); break;
                }
                // Adding startRotation cancels the offset applied in Start, leaving the wheel at
                // tutorialAngle modulo 360. Indices outside 0–6 fall back to the 110–140° range.
                rotation += tutorialAngle + startRotation;
            }
            
            // The rotation is relative to the current angle and lasts 5 to 7 s.
            wheel.DORotate(new Vector3(0f, 0f, rotation), Random.Range(5f, 7f), RotateMode.LocalAxisAdd)
                .SetEase(Ease.InOutQuint).OnUpdate(() =>
                {
                    // Each frame adds the angle moved since the previous frame. The tick sound
                    // plays after every 50° accumulated, so ticks slow down as the wheel does.
                    float rotationDelta = Mathf.Abs(wheel.transform.rotation.eulerAngles.z - lastRotation);
                    lastRotation = wheel.transform.rotation.eulerAngles.z;
                    tickTime += rotationDelta;
                    if (tickTime >= 50)
                    {
                        AudioManager.Instance.Play(soundSpin, Random.Range(0.5f, 1.0f));
                        tickTime = 0;
                    }
                });
            

            int stepCount = 7;
            float angleStep = 360f / stepCount;

            // Seven segments of about 51.43° each, counted backwards from the combined angle. For
            // example, startRotation 100 and newRotationDegree 200 give 300 / 51.43 = 5.83, floor
            // 5, so index = 7 − 5 − 1 = 1. The result stays within 0–6.
            int index = stepCount - Mathf.FloorToInt(((startRotation + newRotationDegree) % 360) / angleStep) - 1;

            if (isTutorial)
                index = tutorialIndex;

            hints = 0;
            coins = 0;
            // The prize is settled now, while the wheel still turns. The default of 50 coins
            // applies only to tutorial indices outside 0–6.
            if (RemoteVars.Get<int>("free_prize", "prize_type") == 1)
            {
                switch (index)
                {
                    case 0: hints = 1; break;
                    case 1: coins = 90; break;
                    case 2: coins = 50; break;
                    case 3: coins = 30; break;
                    case 4: coins = 20; break;
                    case 5: coins = 100; break;
                    case 6: coins = 5; break;
                    default: coins = 50; break;
                }
            }
            else
            {
                switch (index)
                {
                    case 0: hints = 1; break;
                    case 1: coins = 150; break;
                    case 2: coins = 50; break;
                    case 3: hints = 3; break;
                    case 4: coins = 250; break;
                    case 5: coins = 100; break;
                    case 6: coins = 25; break;
                    default: coins = 50; break;
                }
            }

            // Waits until no tween on the wheel is running before paying.
            while (DOTween.IsTweening(wheel))
                yield return null;

            if (hints > 0)
            {
                AppController.Instance.AddHints(hints, "spin");
                CurrencyEffectController.Instance.SpawnHints(hints, wheel.transform.position, PanelHints.Instance);
            }

            if (coins > 0)
            {
                // Coins are multiplied and stored back (for example, 100 × 2 = 200), so a
                // double-up repeats the multiplied amount. Hints are paid as listed.
                coins = Mathf.RoundToInt(coins * AppController.Instance.CoinMultiplier);
                AppController.Instance.AddCoins(coins, "spin");
                CurrencyEffectController.Instance.SpawnCoins(coins, wheel.transform.position, PanelCoins.Instance);
            }

            // The tutorial is marked done only after a prize has been paid, and progress is saved
            // before input returns.
            SecurePrefs.SetBool("free_prize_tutorial", true);
            Albeza.AlbezaController.Instance.SaveProgress();
            Albeza.AlbezaController.Instance.EnableInput();

            yield return Wait.For(1.5f);

            buttonSkip.gameObject.SetActive(true);
            buttonSkip.transform.DOScale(1f, .2f).SetEase(Ease.OutBack);

            isSpinning = false;
        }

        public void Skip()
        {
            // Unloads immediately, with no fade-out.
            SceneManager.UnloadSceneAsync("Gacha");
        }

        private void Update()
        {
            // Escape is ignored until the spin coroutine clears isSpinning.
            if (Input.GetKeyUp(KeyCode.Escape) && !isSpinning)
                Skip();
        }
    }
}
