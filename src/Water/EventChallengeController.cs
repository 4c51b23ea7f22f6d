/*
 * The controller of an event's challenge screen. It names the event and starts the event's next
 * level: the level after the completed ones, in the Game scene, closing this screen.
 */
using Five;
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
    }
}
