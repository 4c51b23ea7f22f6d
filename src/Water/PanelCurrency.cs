/*
 * Displays a currency amount as text and rewrites the text only when the value changes; subclasses
 * supply the amount by overriding GetCurrentValue.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
	public class PanelCurrency : MonoBehaviour
	{
		public TextMeshProUGUI valueText;

		[HideInInspector]
		public long valueToBeAdded;

		[HideInInspector]
		public Image image;

		/// <summary>
		/// Starts at -1, so the first Update normally writes the text.
		/// </summary>
		long lastValue = -1;

		void Start()
		{
			image = GetComponentInChildren<Image>();

			Update();
		}

		void Update()
		{
			// valueToBeAdded is held back from the display, e.g. 120 owned with 20 pending shows
			// 100 until it is cleared.
			long value = GetCurrentValue() - valueToBeAdded;

			if (lastValue != value)
			{
				lastValue = value;
				valueText.text = lastValue.ToString();
			}
		}

		protected virtual long GetCurrentValue()
		{
			return 0;
		}
	}
}
