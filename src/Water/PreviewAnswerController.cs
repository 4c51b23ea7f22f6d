/*
 * Controls the additive PreviewAnswer scene, which offers to reveal the answer for a rewarded ad
 * or to skip. The callback must be set before either choice. It receives true in the ad callback
 * and false on skip, and both paths unload the scene.
 */
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections;

namespace Water
{
    public class PreviewAnswerController : SceneSingleton<PreviewAnswerController>
    {
        private System.Action<bool> callback;

        public RectTransform content;
        public RectTransform buttonSkip;
        public float skipDelay = 0.5f;

        public void SetCallback(System.Action<bool> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Punches the content's scale, then after skipDelay seconds reveals the skip button by
        /// scaling it up from zero.
        /// </summary>
        private IEnumerator Start()
        {
            buttonSkip.gameObject.SetActive(false);
            buttonSkip.transform.localScale = Vector3.zero;

            content.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10, 1).SetEase(Ease.OutBack);

            yield return Five.Wait.For(skipDelay);

            buttonSkip.gameObject.SetActive(true);
            buttonSkip.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
        }

        public void ShowMe()
        {
            // Everything inside runs in the rewarded ad's callback under the "show_answer" tag. It
            // marks the hint as shown and retries the level before unloading.
            Singleton<AppController>.Instance.ShowRewardedAd(() =>
            {
                callback.Invoke(true);

                SceneSingleton<DrawController>.Instance.MarkHintShown();
                SceneSingleton<GameController>.Instance.Retry();

				SceneManager.UnloadSceneAsync("PreviewAnswer");
            }, "show_answer");
        }

        public void Skip()
        {
            callback.Invoke(false);
            
			SceneManager.UnloadSceneAsync("PreviewAnswer");
        }
    }
}
