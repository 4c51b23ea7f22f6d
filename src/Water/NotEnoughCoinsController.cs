/*
 * Runs the not-enough-coins popup scene. Start fades the canvas in, waits until alpha reaches 0.9,
 * then pops the title and two buttons in 0.1 s apart. The rewarded ad's callback runs the action
 * given to SetCallback and unloads this scene, while the shop button leaves the popup loaded.
 */
using DG.Tweening;
using Five;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Water
{
	public class NotEnoughCoinsController : SceneSingleton<NotEnoughCoinsController>
	{
		Action callback;

		public CanvasGroup canvasGroup;
		public TextMeshProUGUI titleText;
		public Button buttonWatchVideo;
		public Button buttonShop;

		public void SetCallback(Action callback)
		{
			this.callback = callback;
		}

		IEnumerator Start()
		{
			titleText.transform.localScale = Vector3.zero;
			buttonWatchVideo.transform.localScale = Vector3.zero;
			buttonShop.transform.localScale = Vector3.zero;

			canvasGroup.alpha = 0f;
			canvasGroup.DOFade(1f, 0.2f);
			while (canvasGroup.alpha < 0.9f)
			{
				yield return null;
			}

			titleText.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
			yield return Wait.For(0.1f);

			buttonWatchVideo.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
			yield return Wait.For(0.1f);

			buttonShop.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
		}

		public void Back()
		{
			SceneManager.UnloadSceneAsync("NotEnoughCoins");
		}

		public void WatchVideo()
		{
			AppController.Instance.ShowRewardedAd(() =>
			{
				// A missing callback is skipped, and the popup still closes.
				if (callback != null)
				{
					callback();
				}

				Back();
			}, "not_enough_coins");
		}

		public void GotoShop()
		{
			AppController.Instance.OpenShop();
		}
	}
}
