/*
 * Opens a clicked TextMeshPro link as a URL: on a pointer click it finds the link under the mouse
 * position and, if one is hit, passes its ID to Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Water
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TextMeshProLink : MonoBehaviour, IPointerClickHandler
	{
		TextMeshProUGUI text;
		
		void Awake()
		{
			this.text = GetComponent<TextMeshProUGUI>();
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(this.text, Input.mousePosition, null);
			// -1 means no link was under the pointer, and the click is ignored.
			if (linkIndex != -1)
			{
				TMP_LinkInfo linkInfo = this.text.textInfo.linkInfo[linkIndex];
				Application.OpenURL(linkInfo.GetLinkID());
			}
		}
	}
}
