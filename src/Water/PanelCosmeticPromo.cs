/*
 * Drives a limited-time cosmetic offer panel. Init resolves the item once, from the type and an id
 * prefixed with water-, glass- or pencil-. The panel shows while the promo has started, time
 * remains and the player lacks the item. Update redraws the countdown each frame, and a click
 * opens the offer with the item, id and IAP id.
 */
using Five;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

namespace Water
{
	public class PanelCosmeticPromo : MonoBehaviour
	{
		CosmeticItem cosmeticItem;

		public TextMeshProUGUI timerText;
		public Cosmetics.Type cosmeticType;
		public string id;
		public string iapId;

		void Init()
		{
			// An empty id or an unhandled type leaves the item null, so UpdateVisibility returns
			// without changing visibility.
			if (string.IsNullOrEmpty(id))
			{
				return;
			}

			if (cosmeticItem != null)
			{
				return;
			}

			switch (cosmeticType)
			{
				case Cosmetics.Type.Water:
					{
						cosmeticItem = Cosmetics.GetWater("water-" + id);
					}
					break;

				case Cosmetics.Type.Glass:
					{
						cosmeticItem = Cosmetics.GetGlass("glass-" + id);
					}
					break;

				case Cosmetics.Type.Pencil:
					{
						cosmeticItem = Cosmetics.GetPencil("pencil-" + id);
					}
					break;
			}
		}

		void Start()
		{
			Init();
			UpdateVisibility();
		}

		public void UpdateVisibility()
		{
			// Calls Init itself, so a call from MainController works on an inactive panel whose
			// Start has not yet run.
			Init();

			if (cosmeticItem == null)
			{
				return;
			}

			gameObject.SetActive(cosmeticItem.IsLimitedPromoStarted() && cosmeticItem.GetLimitedDuration().Ticks > 0 && !Cosmetics.HasItem(cosmeticType, cosmeticItem.id));
		}

		void Update()
		{
			if (cosmeticItem == null)
			{
				return;
			}

			var remainingDuration = cosmeticItem.GetLimitedDuration();
			var sb = new StringBuilder();

			// Dividing ticks by 10^7 gives whole seconds, floored at 0. For example, 93784 s shows
			// "1 Day(s)" and 3725 s shows "01:02:05".
			long secondsTotal = Convert.ToInt64(Mathf.Max(0, remainingDuration.Ticks / 1000L / 10000L));
			long days = secondsTotal / 60L / 60L / 24L;
			long hours = (secondsTotal / 60L / 60L) % 24L;
			long minutes = (secondsTotal / 60L) % 60L;
			long seconds = secondsTotal % 60L;

			if (days > 0)
			{
				sb.Append(days);
				sb.Append(" Day(s)");
			}
			else
			{
				if (hours < 10)
				{
					sb.Append("0");
				}
				sb.Append(hours);
				sb.Append(":");
				if (minutes < 10)
				{
					sb.Append("0");
				}
				sb.Append(minutes);
				sb.Append(":");
				if (seconds < 10)
				{
					sb.Append("0");
				}
				sb.Append(seconds);
			}

			timerText.text = sb.ToString();
		}

		public void OnClick()
		{
			AppController.Instance.OpenCosmeticPromo(cosmeticItem, id, AppController.IapId(iapId));
		}
	}
}
