/*
 * A full-screen fade overlay reached through a singleton. Show fades the canvas group in and
 * blocks input, and Hide fades it out and deactivates the object. Starting either fade stops the
 * other one's coroutine, and the optional action runs once its fade finishes. isFading is true
 * while either coroutine runs.
 */
using System.Collections;
using UnityEngine;
using Five;
using System;

namespace Water
{
    public class PanelFade : Singleton<PanelFade>
    {
        public CanvasGroup CanvasGroup => canvasGroup;

        private Coroutine showCoroutine;
        private Coroutine hideCoroutine;

        [SerializeField]
        private CanvasGroup canvasGroup;

        public bool isFading => showCoroutine != null || hideCoroutine != null;

        protected override void Awake()
        {
            base.Awake();

            // Starts transparent, so the first Show fades up from zero.
            canvasGroup.alpha = 0;
        }

        /// <summary>
        /// Input is blocked at once, before alpha rises. If a show is already running, that
        /// coroutine continues and the new action is dropped.
        /// </summary>
        private void ShowFade(Action action)
        {
            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
                hideCoroutine = null;
            }

            canvasGroup.blocksRaycasts = true;
            if (gameObject.activeSelf == false)
            {
                canvasGroup.alpha = 0;
                gameObject.SetActive(true);
            }

            if (showCoroutine == null)
                showCoroutine = StartCoroutine(ShowCoroutine(action));
        }

        /// <summary>
        /// Does nothing, and never runs the action, when the overlay is inactive. Otherwise alpha
        /// snaps to 1, so a Hide that interrupts a half-finished Show starts from opaque; input is
        /// released at once.
        /// </summary>
        private void HideFade(Action action = null)
        {
            if (gameObject.activeSelf == false)
                return;

            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
                showCoroutine = null;
            }

            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = false;

            if (hideCoroutine == null)
                hideCoroutine = StartCoroutine(HideCoroutine(action));
        }

        private IEnumerator ShowCoroutine(Action action = null)
        {
            while (canvasGroup.alpha < 1)
            {
                // Rises at 3 alpha per second, so a full fade takes about a third of a second; the
                // assignment after the loop clamps any overshoot.
                canvasGroup.alpha += 3 * Time.deltaTime;
                yield return null;
            }
            canvasGroup.alpha = 1;
            showCoroutine = null;
            if (action != null) action();
        }

        private IEnumerator HideCoroutine(Action action = null)
        {
            while (canvasGroup.alpha > 0)
            {
                canvasGroup.alpha -= 3 * Time.deltaTime;
                yield return null;
            }
            canvasGroup.alpha = 0;
            // Deactivation happens before the action, so the callback runs with the overlay
            // already gone.
            gameObject.SetActive(false);
            hideCoroutine = null;
            if (action != null) action();
        }

        public static void Show(Action action = null)
        {
            Instance.ShowFade(action);
        }

        public static void Hide(Action action = null)
        {
            Instance.HideFade(action);
        }
    }
}
