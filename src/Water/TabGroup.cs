/*
 * Switches between tabbed pages. OpenTab gives the chosen tab activeColor and shows its page,
 * grays out and hides the rest, stores the index and raises onTabChanged. Start opens the preset
 * activeTab and hooks each tab button to OpenTab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Water
{
	public sealed class TabGroup : MonoBehaviour
	{
		[System.Serializable]
		public struct TabbedPage
		{
			public Button tab;
			public RectTransform page;
		}
		
		public Color activeColor;
		public Color inactiveColor;
		public TabbedPage[] pages;
		public int activeTab;

		public OnTabChangedEvent onTabChanged;

		[System.Serializable]
		public class OnTabChangedEvent : UnityEvent<int> {}
		
		void Start()
		{
			OpenTab(activeTab);
			
			for(int i = 0; i < pages.Length; i++)
			{
				// The loop index is copied so each listener keeps its own tab number instead of
				// sharing i.
				int tabIndex = i;
				pages[i].tab.onClick.AddListener(() => OpenTab(tabIndex));
			}
		}
		
		public void OpenTab(int index)
		{
			for(int i = 0; i < pages.Length; i++)
			{
				if(i == index)
				{
					pages[i].tab.image.color = activeColor;
					pages[i].page.gameObject.SetActive(true);
				}
				else
				{
					pages[i].tab.image.color = inactiveColor;
					pages[i].page.gameObject.SetActive(false);
				}
			}

			this.activeTab = index;
			// The event fires on every call, including the first one from Start.
			this.onTabChanged.Invoke(index);
		}
	}
}
