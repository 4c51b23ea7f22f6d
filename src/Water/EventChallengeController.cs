/*
 * The controller of an event's challenge screen. It names the event and starts the event's next
 * level: the level after the completed ones, in the Game scene, closing this screen. Back (or Escape)
 * closes the screen and returns to the menu.
 */
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    public class EventChallengeController : SceneSingleton<EventChallengeController>
    {
        public string eventId;

        public void Play()
        {
            GameController.SetGameInfo(eventId, (long)Events.GetProgress(eventId, "level") + 1);

            SceneManager.UnloadSceneAsync(gameObject.scene.name);
            SceneSingleton<MainController>.Instance.LoadScene("Game", true);
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Back();
            }
        }

        public void Back()
        {
            Singleton<Albeza.AlbezaController>.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                Singleton<Albeza.AlbezaController>.Instance.EnableInput();
                SceneManager.UnloadSceneAsync(gameObject.scene.name);
                SceneSingleton<MainController>.Instance.Start();
            });
        }
    }
}
