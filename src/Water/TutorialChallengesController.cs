/*
 * Exits the tutorial. Skip, which also runs whenever Escape is released, ends the tutorial and
 * raises onSkip. PlayChallenges unloads the Game scene without waiting, switches to challenges and
 * ends the tutorial without raising onSkip.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Five;

namespace Water
{
  public class TutorialChallengesController : SceneSingleton<TutorialChallengesController>
  {
    public UnityEvent onSkip = new UnityEvent();

    public TutorialController tutorialController;

    public void PlayChallenges()
    {
      SceneManager.UnloadSceneAsync("Game");
      SceneSingleton<MainController>.Instance.ChooseChallenges();
      tutorialController.Skip();
    }

    public void Skip()
    {
      tutorialController.Skip();
      onSkip.Invoke();
    }

    void Update()
    {
      if (Input.GetKeyUp(KeyCode.Escape))
      {
        Skip();
      }
    }
  }
}
