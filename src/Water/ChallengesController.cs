/*
 * The "Challenges" screen opened from the menu. Play starts the current level of a challenge class
 * (dont_drop, precise, turn_on, flip) in the Game scene, or its level 1 again once all its levels are won;
 * Home (or Escape) goes back to the menu.
 */
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    public class ChallengesController : MonoBehaviour
    {
        private void Start()
        {
            PanelFade.Hide(null);
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Home();
            }
        }

        public void Play(string levelClass)
        {
            long level = Singleton<AppController>.Instance.GetLevelCurrent(levelClass);
            if (level > Singleton<AppController>.Instance.GetLevelCount(levelClass))
            {
                level = 1;
            }

            Singleton<Albeza.AlbezaController>.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                Singleton<Albeza.AlbezaController>.Instance.EnableInput();
                SceneManager.UnloadSceneAsync("Challenges");
                GameController.SetGameInfo(levelClass, level);
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }

        public void Home()
        {
            SecurePrefs.AddLong(AppController.TkHomePush, 1);

            Singleton<Albeza.AlbezaController>.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                Singleton<Albeza.AlbezaController>.Instance.EnableInput();
                SceneManager.UnloadSceneAsync("Challenges");
                SceneSingleton<MainController>.Instance.Start();
            });
        }
    }
}
