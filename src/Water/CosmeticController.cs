/*
 * The "Cosmetic" screen. Lists the visible waters, one item each, and re-initialises every item
 * whenever one is clicked or its limited time runs out, so locked / unlocked / equipped stay current.
 * Back (or Escape) fades out, unloads the screen and lets the menu re-apply the water and glass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Five;

namespace Water
{
    public class CosmeticController : MonoBehaviour
    {
        public enum State
        {
            Locked,
            Unlocked,
            Equipped
        }

        public CosmeticWaterItem itemPrefab;
        public RectTransform content;

        private List<CosmeticWaterItem> items = new List<CosmeticWaterItem>();

        private void Start()
        {
            PanelFade.Hide(null);

            foreach (CosmeticWater water in Cosmetics.allWaters)
            {
                if (!water.IsVisible())
                {
                    continue;
                }

                CosmeticWaterItem item = Instantiate(itemPrefab, content);
                item.gameObject.SetActive(true);
                item.Init(water.id);
                item.onClick.AddListener(UpdateItems);
                item.onDurationEnded.AddListener(UpdateItems);
                items.Add(item);
            }
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Back();
            }
        }

        private void UpdateItems()
        {
            foreach (CosmeticWaterItem item in items)
            {
                bool visible = Cosmetics.GetWater(item.id).IsVisible();
                item.gameObject.SetActive(visible);
                if (visible)
                {
                    item.Init(item.id);
                }
            }
        }

        public void Back()
        {
            PanelFade.Show(() =>
            {
                PanelFade.Hide();
                SceneManager.UnloadSceneAsync("Cosmetic");

                if (SceneSingleton<MainController>.Instance != null)
                {
                    SceneSingleton<MainController>.Instance.UpdateObjects();
                }
            });
        }
    }
}
