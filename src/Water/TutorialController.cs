/*
 * Runs a tutorial scene: input is blocked, the content pulses, and the skip button stays hidden
 * for skipDelay seconds before scaling in. Input is then restored. Skip, or Escape, unloads the
 * scene this object lives in, and restores input itself when it comes before the skip button.
 */
using System.Collections;
using DG.Tweening;
using Five;
using Albeza;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    public class TutorialController : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform buttonSkip;

        public float skipDelay = 0.5f;

        IEnumerator Start()
        {
            Singleton<AlbezaController>.Instance.DisableInput();

            buttonSkip.gameObject.SetActive(false);
            // Starting from zero scale lets the later DOScale grow the button into view.
            buttonSkip.transform.localScale = Vector3.zero;

            content.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10, 1).SetEase(Ease.OutBack);

            yield return Wait.For(skipDelay);

            buttonSkip.gameObject.SetActive(true);
            buttonSkip.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);

            // Input comes back once the skip button is shown, or at an earlier skip.
            Singleton<AlbezaController>.Instance.EnableInput();
        }

        public void Skip()
        {
            if (!buttonSkip.gameObject.activeSelf)
            {
                Singleton<AlbezaController>.Instance.EnableInput();
            }
            SceneManager.UnloadSceneAsync(gameObject.scene.name);
        }

        void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Skip();
            }
        }
    }
}
