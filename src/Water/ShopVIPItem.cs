/*
 * Shows one subscription option as either a price or, once subscribed, a remaining-time text with
 * a check mark. ShopController switches the state with MarkUnsubscribed and MarkSubscribed and
 * listens on onClick, which OnClick forwards.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Water
{
	public class ShopVIPItem : MonoBehaviour
	{
		public RectTransform panelPrice;
		public TextMeshProUGUI priceText;

		public RectTransform panelTimer;
		public TextMeshProUGUI timerText;

		public Image check;

		public UnityEvent onClick = new UnityEvent();

		public void MarkUnsubscribed(string price)
		{
			this.panelPrice.gameObject.SetActive(true);
			this.panelTimer.gameObject.SetActive(false);
			this.check.gameObject.SetActive(false);
			this.priceText.text = price;
		}

		public void MarkSubscribed(string duration)
		{
			this.panelPrice.gameObject.SetActive(false);
			this.panelTimer.gameObject.SetActive(true);
			this.check.gameObject.SetActive(true);
			this.timerText.text = duration;
		}

		public void OnClick()
		{
			this.onClick.Invoke();
		}
	}
}
