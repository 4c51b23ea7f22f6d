/*
 * Supplies the coin count to PanelCurrency and opens the shop on click. A static list tracks
 * enabled panels, so Instance returns the most recently enabled one still enabled, or null when
 * none is.
 */
using Five;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Water
{
	public class PanelCoins : PanelCurrency
	{
		protected override long GetCurrentValue()
		{
			return AppController.Instance.Coins;
		}

		void OnEnable()
		{
			activePanelCoins.Add(this);
		}

		void OnDisable()
		{
			activePanelCoins.Remove(this);
		}

		public void OnClick()
		{
			AppController.Instance.OpenShop();
		}

		public static PanelCoins Instance
		{
			get
			{
				if (activePanelCoins.Count == 0)
				{
					return null;
				}
				else
				{
					return activePanelCoins[activePanelCoins.Count - 1];
				}
			}
		}

		static List<PanelCoins> activePanelCoins = new List<PanelCoins>();
	}
}
