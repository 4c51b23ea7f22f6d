/*
 * One level entry in the levels panel: it shows the level's preview, star count and lock cover,
 * and on tap either shows a locked popup or passes its level number to onClick, which
 * LevelsController wires to start the game.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System;

namespace Water
{
    public class LevelsItem : MonoBehaviour
    {
        public Action<long> onClick;
        public RawImage previewImage;
        public long level;
        public Image[] starImages;
        public Image checkImage;
        public TextMeshProUGUI levelText;

        public RectTransform panelLocked;

        [Header("Sprites")]
        public Sprite starActive;
        public Sprite starInactive;

        public void SetUnlocked(bool unlocked)
        {
            panelLocked.gameObject.SetActive(!unlocked);
        }

        public void SetStar(int stars)
        {
            // Lights the first stars images: with stars 2 and three images, the first two get
            // starActive and the third starInactive.
            for (int i = 0; i < starImages.Length; i++)
            {
                if (i < stars)
                {
                    starImages[i].sprite = starActive;
                }
                else
                {
                    starImages[i].sprite = starInactive;
                }
            }

            checkImage.gameObject.SetActive(stars > 0);

            // The label uses level, so level must be set before this call.
            levelText.text = level.ToString();
        }

        private void OnDestroy()
        {
            if (Five.Singleton<AppController>.Instance.HasCustomLevelPreview(level, "thumbs_") && previewImage.texture != null)
            {
                Destroy(previewImage.texture);
                previewImage.texture = null;
            }
        }

        public void OnClick()
        {
            // The lock cover's visibility, set by SetUnlocked, decides whether a tap is blocked.
            if (panelLocked.gameObject.activeSelf)
            {
                MNPopup p = new MNPopup(Five.Localization.GetText("locked"), Five.Localization.GetText("locked_description"));
                p.AddAction(Five.Localization.GetText("ok"), () => { });
                p.Show();
                return;
            }

            onClick(level);
        }
    }
}
