/*
 * The "CompleteStars" offer shown after a two-star finish: watch a rewarded ad to get the third star,
 * or skip. The callback set by the result screen runs exactly once (true after the ad, false on skip),
 * then the screen unloads itself.
 */
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections;

namespace Water
{
    public class CompleteStarsController : SceneSingleton<CompleteStarsController>
    {
        private System.Action<bool> callback;
        private bool isDone;

        public RectTransform content;
        public RectTransform buttonSkip;
        public float skipDelay = 0.5f;

        public void SetCallback(System.Action<bool> callback)
        {
            this.callback = callback;
        }

        private IEnumerator Start()
        {
            SecurePrefs.AddLong(AppController.TkCollectStarIcon, 1);

            buttonSkip.gameObject.SetActive(false);
            buttonSkip.transform.localScale = Vector3.zero;

            content.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10, 1).SetEase(Ease.OutBack);

            yield return Five.Wait.For(skipDelay);

            buttonSkip.gameObject.SetActive(true);
            buttonSkip.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
        }

        public void Watch()
        {
            if (isDone)
            {
                return;
            }

            SecurePrefs.AddLong(AppController.TkCollectStarPush, 1);

            Singleton<AppController>.Instance.ShowRewardedAd(() =>
            {
                if (isDone)
                {
                    return;
                }

                SecurePrefs.AddLong(AppController.TkCollectStarWatch, 1);
                Close(true);
            }, "complete_stars");
        }

        public void Skip()
        {
            if (isDone)
            {
                return;
            }

            Close(false);
        }

        private void Close(bool watched)
        {
            isDone = true;

            if (callback != null)
            {
                callback.Invoke(watched);
            }

            SceneManager.UnloadSceneAsync("CompleteStars");
        }
    }
}
