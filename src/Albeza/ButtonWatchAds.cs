/*
 * The "watch a video" mark on a button: its content shows only while a rewarded ad is ready, unless
 * forceEnabled says the button needs no ad.
 */
using UnityEngine;

namespace Albeza
{
	public class ButtonWatchAds : MonoBehaviour
	{
		public bool forceEnabled;

		void Update()
		{
			bool show = forceEnabled || AlbezaController.Instance.IsRewardedAdAvailable;
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(show);
			}
		}
	}
}
