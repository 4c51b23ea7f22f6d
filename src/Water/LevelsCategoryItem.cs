/*
 * Fills one chapter card in the chapter list: LevelsController calls SetContent with the chapter's
 * preview, level range, star tally and lock state, and the card passes its chapter number back
 * through onClick when tapped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System;

namespace Water
{
    public class LevelsCategoryItem : MonoBehaviour
    {
        private int chapter;
        private int startLevel;

        public RawImage previewImage;
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI starText;

        public RectTransform panelLocked;
        public TextMeshProUGUI starNeededText;

        public Action<int> onClick;

        public void SetContent(int chapter, Texture2D preview, string title, string star, int startLevel, bool isUnlocked)
        {
            this.chapter     = chapter;
            this.startLevel  = startLevel;

            previewImage.texture   = preview;
            levelText.text         = title;
            starText.text          = star;
            panelLocked.gameObject.SetActive(!isUnlocked);
            // The stars-needed label is filled for unlocked chapters too; it is only seen while
            // panelLocked is active.
            starNeededText.text = Five.Singleton<AppController>.Instance.GetStarsNeededInChapter(chapter).ToString();
        }

        private void OnDestroy()
        {
            // The preview is destroyed only when AppController reports a custom preview for the
            // chapter's first level.
            if (Five.Singleton<AppController>.Instance.HasCustomLevelPreview(startLevel, "thumbs_") && previewImage.texture != null)
            {
                Destroy(previewImage.texture);
                previewImage.texture = null;
            }
        }

        public void OnClick()
        {
            onClick(chapter);
        }
    }
}
