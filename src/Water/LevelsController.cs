/*
 * Drives the level select scene through two panels. Start builds one card per chapter, summing
 * stars over each chapter's ten levels, and scrolls the list according to how many chapters are
 * unlocked. Picking an unlocked card fades to the levels panel, where ten LevelsItem entries are
 * rebuilt for that chapter; BackToChapter or Escape destroys them and returns. Choosing a level,
 * or going Home, disables input, fades out, unloads the Levels scene and hands control to the game
 * or main menu, re-enabling input inside the fade callback.
 */
using Five;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Albeza;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Water
{
    public class LevelsController : MonoBehaviour
    {
        //== UI ==========

        [Header("UI")]
        public TextMeshProUGUI starText;

        // Category UI.
        [Header("Category")]
        public RectTransform panelCategory;
        /// <summary>
        /// Template cloned once per chapter under categoryContent.
        /// </summary>
        public LevelsCategoryItem categoryPrefab;
        public ScrollRect categoryScrollRect;
        public RectTransform categoryContent;
        /// <summary>
        /// Kept after all cloned chapter cards by SetAsLastSibling in Start.
        /// </summary>
        public RectTransform comingSoon;

        // Level UI.
        [Header("Levels")]
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI levelStarText;
        public Slider levelCompletedBar;
        public TextMeshProUGUI levelCompletedText;

        public RectTransform panelLevels;
        public ScrollRect levelScrollRect;
        public RectTransform levelContent;
        public LevelsItem levelPrefab;

        /// <summary>
        /// Level entries currently on panelLevels; ClearLevels empties and destroys them before
        /// each rebuild.
        /// </summary>
        private List<LevelsItem> levelItems = new List<LevelsItem>();

        //== Init ==========

        private void Start()
        {
            PanelFade.Hide();

            panelCategory.gameObject.SetActive(true);
            panelLevels.gameObject.SetActive(false);

            // Init Category.
            int chapterUnlocked = 0;
            for (int i = 1; i <= Singleton<AppController>.Instance.ChapterCount; i++)
            {
                int star = 0;
                // Each chapter covers ten consecutive levels: chapter 3 gives start 21 and end 30.
                int start = (i - 1) * 10 + 1;
                int end = i * 10;
                for (int j = start; j <= end; j++)
                {
                    star += Singleton<AppController>.Instance.GetLevelStars(j);
                }

                bool isUnlocked = Singleton<AppController>.Instance.IsChapterUnlocked(i);
                var item = Instantiate(categoryPrefab, categoryContent);
                item.gameObject.SetActive(true);
                // The tally is shown out of 30, three stars for each of ten levels, and the title
                // reads like 21-30.
                item.SetContent(i,
                    Singleton<AppController>.Instance.GetLevelPreview(start, "thumbs_"),
                    start + "-" + end,
                    star + "/" + 30,
                    start,
                    isUnlocked);
                // Each card reports its chapter number to Item_onClick.
                item.onClick += Item_onClick;

                // Cannt break, need to count number of chapter unlocked.
                if (isUnlocked)
                {
                    chapterUnlocked++;
                }
            }

            // Refresh stars.
            levelText.text = "1-" + Singleton<AppController>.Instance.LevelCount;
            // Total stars are shown against three per level over all levels.
            starText.text = Singleton<AppController>.Instance.CurrentStars.ToString() + "/" + Singleton<AppController>.Instance.LevelCount * 3;

            // Coming soon always is last sibling.
            comingSoon.SetAsLastSibling();

            StartCoroutine(SnapChapter(chapterUnlocked));
        }

        //== Destroy ==========

        private void OnDestroy()
        {
            // Asks Unity to unload assets that nothing references anymore once this scene's
            // objects are gone.
            Resources.UnloadUnusedAssets();
        }

        //== UI Method ==========

        public void Home()
        {
			Debug.LogError("主菜单YAdsController");
			
			// Passes 1 to SecurePrefs.AddLong under the key tracker_home_push each time Home runs.
			SecurePrefs.AddLong("tracker_home_push", 1);
			
            // Input stays disabled through the fade and is re-enabled in the callback just before
            // the Levels scene unloads and MainController starts again.
            Five.Singleton<Albeza.AlbezaController>.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                Five.Singleton<Albeza.AlbezaController>.Instance.EnableInput();
                SceneManager.UnloadSceneAsync("Levels");
                SceneSingleton<MainController>.Instance.Start();
            });
        }
        #region back


        // Back.
        private void Update()
        {
            // Escape on the chapter panel leaves for the main menu; on the levels panel it returns
            // to the chapter list.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (panelCategory.gameObject.activeSelf)
                {
                    Home();
                }
                else
                {
                    BackToChapter();
                }
            }
        }
        #endregion
        #region Chapter
        public void BackToChapter()
        {
            PanelFade.Show(() =>
            {
                PanelFade.Hide();
                panelCategory.gameObject.SetActive(true);
                panelLevels.gameObject.SetActive(false);
                // Entries are dropped so the next chapter opened starts from an empty list.
                ClearLevels();
            });
        }

        public void Item_onClick(int chapter)
        {
            // Locked?
            if (Singleton<AppController>.Instance.IsChapterUnlocked(chapter) == false)
            {
                MNPopup p = new MNPopup(Five.Localization.GetText("not_enough_stars"), Five.Localization.GetText("collect_stars_to_unlock", new Dictionary<string, string>()
                {
                    { "0", Singleton<AppController>.Instance.GetStarsNeededInChapter(chapter).ToString() }
                }));
                p.AddAction(Five.Localization.GetText("ok"), () => { });
                p.Show();
                return;
            }

            PanelFade.Show(() =>
            {
                PanelFade.Hide();

                panelCategory.gameObject.SetActive(false);
                panelLevels.gameObject.SetActive(true);

                ClearLevels();

                int start = (chapter - 1) * 10 + 1;
                int end = chapter * 10;
                levelText.text = Five.Localization.GetText("level_title", new Dictionary<string, string>() { { "0", start + "-" + end } }).ToUpper();

                int completed = 0;
                int star = 0;
                // start is advanced inside the loop, so each pass reads and adds the next level of
                // the chapter.
                for (int i = 0; i < 10; i++)
                {
                    int levelStar = Singleton<AppController>.Instance.GetLevelStars(start);
                    if (levelStar > 0)
                    {
                        completed++;
                    }
                    star += levelStar;
                    AddLevel(start++);
                    // A snap coroutine is started on every pass, each with the completed count so
                    // far.
                    StartCoroutine(SnapLevel(completed));
                }
                levelStarText.text = star + "/" + 30;

                // Upadate complete.
                levelCompletedBar.maxValue = 10;
                levelCompletedBar.value = completed;
                levelCompletedText.text = completed + "/" + 10;
            });
        }

        // Snap to chapter content.
        private IEnumerator SnapChapter(int chapterUnlocked)
        {
            // Yields a frame so the freshly instantiated cards are laid out before the scroll
            // position is set.
            yield return null;
            // With 5 chapters, 2 unlocked gives 1 - 0.5/4 = 0.875; 1 unlocked gives 1.125, clamped
            // to 1, the top of the list.
            categoryScrollRect.verticalNormalizedPosition = Mathf.Clamp(1.0f - ((chapterUnlocked - 1.5f) / (Singleton<AppController>.Instance.ChapterCount - 1)), 0, 1);
        }

        private IEnumerator SnapLevel(int levelCompleted)
        {
            yield return null;

            // Fewer than 4 completed levels keep the list at the top, 4 or 5 put it midway, 6 or
            // more scroll to the bottom.
            if (levelCompleted < 4)
            {
                levelScrollRect.verticalNormalizedPosition = 1;
            }
            else if (levelCompleted < 6)
            {
                levelScrollRect.verticalNormalizedPosition = 0.5f;
            }
            else
            {
                levelScrollRect.verticalNormalizedPosition = 0;
            }
        }
        #endregion

        #region Level
        private void ClearLevels()
        {
            while (levelItems.Count > 0)
            {
                var l = levelItems[0];
                // Each entry leaves the list before Destroy is requested, so the loop ends once
                // the list is empty.
                levelItems.RemoveAt(0);
                Destroy(l.gameObject);
            }
        }

        private void AddLevel(int level)
        {
            var l = Instantiate(levelPrefab, levelContent);
            l.gameObject.SetActive(true);
            // level is set before SetStar, which writes it into the label.
            l.level = level;
            l.previewImage.texture = Singleton<AppController>.Instance.GetLevelPreview(level, "thumbs_");
            l.SetStar(Singleton<AppController>.Instance.GetLevelStars(level));
            l.SetUnlocked(Singleton<AppController>.Instance.IsLevelUnlocked(level));
            // The entry passes back its own level number when clicked while not locked.
            l.onClick = (chosenLevel) =>
            {
                Five.Singleton<AppController>.Instance.ChooseLevel(chosenLevel);
                Five.Singleton<Albeza.AlbezaController>.Instance.DisableInput();
                PanelFade.Show(() =>
                {
                    Five.Singleton<Albeza.AlbezaController>.Instance.EnableInput();
                    SceneManager.UnloadSceneAsync("Levels");
                    // The game is set up for the main mode and the chosen level before the Game
                    // scene is loaded additively.
                    GameController.SetGameInfo("main", chosenLevel);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            };

            levelItems.Add(l);
        }
        #endregion
    }
}
