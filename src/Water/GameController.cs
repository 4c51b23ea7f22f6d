/*
 * Runs one play session of the Game scene. The static SetGameInfo stores the game class and level
 * before the scene loads, and Start uses them to build the flow, the view and the level. Update
 * then watches the simulation timer and the Escape key. A timeout or a level failure leads to
 * Retry, which fades out and reloads the Game scene additively. A completion disables drawing and
 * hands control to the view. A Retry requested during a fade is parked in retryHalted and replayed
 * by Update once the fade ends, and the static showHintOnRetry carries the hint state across that
 * reload.
 */
using Five;
using Albeza;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows;
using Water.Flows.Views;

namespace Water
{
    public class GameController : SceneSingleton<GameController>
    {
        /// <summary>
        /// These are static so they outlive the Game scene being unloaded and loaded again; the
        /// next Start reads them.
        /// </summary>
        private static string selectedGameClass;
        private static long selectedLevel;

        /// <summary>
        /// Retry sets this from the draw controller's hint state just before reloading, and the
        /// next Start reads it and then clears it.
        /// </summary>
        public static bool showHintOnRetry;

        public static void SetGameInfo(string gameClass, long level)
        {
            selectedGameClass = gameClass;
            selectedLevel = level;
        }

        public BaseFlowView View => view;
        public string CurrentGameClass => selectedGameClass;
        public long CurrentLevel => currentLevel;
        public bool IsRetrying => isRetrying;
        public bool IsCompleted => isCompleted;
        /// <summary>
        /// This goes negative once the simulation runs past the maximum, and Update retries when it
        /// reaches zero or below. For example, a maximum of 20 and a simulation time of 21.5 give
        /// -1.5.
        /// </summary>
        public float TimeRemaining => simulationMaxDuration - SceneSingleton<LevelController>.Instance.SimulationTime;
        public float SimulationMaxDuration => simulationMaxDuration;
        public float SimulationMinResetDuration => simulationMinResetDuration;

        private bool isRetrying;
        private bool retryHalted;
        private bool isCompleted;
        private bool isTimerDisabled;

        private long currentLevel;
        private float simulationMaxDuration;
        private float simulationMinResetDuration;

        private BaseFlowView view;

        void Start()
        {
            PanelFade.Hide();

            simulationMaxDuration = RemoteVars.Get<float>("game", "sim_max_duration");
            simulationMinResetDuration = RemoteVars.Get<float>("game", "sim_min_reset_duration");

            Singleton<AppController>.Instance.ApplyWaterColor();

            currentLevel = selectedLevel;

            // The flow is handed over first, then the view is built, then listeners are attached,
            // then the level text is deserialized, and Ready comes last. Any completion or failure
            // raised after the listeners are added reaches this controller.
            SceneSingleton<LevelController>.Instance.Initialize(Singleton<AppController>.Instance.LoadFlow(selectedGameClass));

            view = Instantiate(Singleton<AppController>.Instance.LoadView(selectedGameClass));
            view.Initialize();

            SceneSingleton<LevelController>.Instance.onCompleted.AddListener(LevelController_onComplete);
            SceneSingleton<LevelController>.Instance.onFailed.AddListener(LevelController_onFailed);

            SceneSingleton<LevelController>.Instance.Deserialize(Singleton<AppController>.Instance.LoadLevel(selectedGameClass, currentLevel).text);
            SceneSingleton<LevelController>.Instance.Ready();

            // A hint that was visible before a retry is shown again after the reload, except in
            // tutorials. The flag is cleared right after, so it applies to one load only.
            if (!SceneSingleton<DrawController>.Instance.IsTutorial && showHintOnRetry)
            {
                SceneSingleton<DrawController>.Instance.Hint();
            }

            showHintOnRetry = false;

            Singleton<AlbezaController>.Instance.RefreshAllAds();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Resources.UnloadUnusedAssets();

            if (view != null)
            {
                Destroy(view.gameObject);
            }
        }

        void Update()
        {
            // This replays a Retry that was parked because a fade was running when it was
            // requested.
            if (retryHalted && !Singleton<PanelFade>.Instance.isFading && SceneManager.sceneCount == 2) // MainController is active on top when there are two active scenes
            {
                Retry();
            }

            // The timeout check runs only while the simulation is running, the level is neither
            // retrying nor completed, and the timer is enabled. For the main game class, a timeout
            // is also logged as a failure before the retry.
            if (SceneSingleton<LevelController>.Instance.IsSimulated && !isRetrying && !isCompleted && !isTimerDisabled && TimeRemaining <= 0)
            {
                if (selectedGameClass == "main")
                {
                    ((MainFlow)SceneSingleton<LevelController>.Instance.Flow).LogFailureEvent();
                }

                Retry();
            }

            // Escape sends the player home only when input is enabled, no fade is running, and at
            // most two scenes are loaded.
            if (Singleton<AlbezaController>.Instance.IsInputEnabled && Input.GetKeyUp(KeyCode.Escape) && SceneManager.sceneCount <= 2 && !Singleton<PanelFade>.Instance.isFading)
            {
                view.Home();
            }
        }

        public void EnableTimer()
        {
            isTimerDisabled = false;
        }
        public void DisableTimer()
        {
            isTimerDisabled = true;
        }

        /// <summary>
        /// The simulation timer restarts only if more than the minimum reset duration is left. With
        /// a minimum of 3, a remaining 5 resets the timer but a remaining 2 does not.
        /// </summary>
        public void TryToResetSimulationTimer()
        {
            if (TimeRemaining > simulationMinResetDuration)
            {
                SceneSingleton<LevelController>.Instance.ResetSimulationTimer();
            }
        }

        /// <summary>
        /// This resets the retry counter and blocks input during the fade. Once the screen is
        /// covered, it unloads the Game scene and restarts the main controller.
        /// </summary>
        public void Home()
        {
            MainFlowView.ResetRetryCounter();

            Singleton<AlbezaController>.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();
                Singleton<AppController>.Instance.ClearSpawnedObjects();

                SceneManager.UnloadSceneAsync("Game");
                SceneSingleton<MainController>.Instance.Start();
            });
        }

        public void Retry()
        {
            // The first call marks the retry and, if a fade is in progress, parks it for Update.
            // When Update calls again, isRetrying is already true, so this block is skipped and
            // the reload goes ahead.
            if (!isRetrying)
            {
                isRetrying = true;

                if (Singleton<PanelFade>.Instance.isFading)
                {
                    retryHalted = true;
                    return;
                }
            }

            Singleton<AppController>.Instance.ChooseLevel(selectedGameClass, currentLevel);

            Singleton<AlbezaController>.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();
                Singleton<AppController>.Instance.ClearSpawnedObjects();

                showHintOnRetry = SceneSingleton<DrawController>.Instance.IsHintShown;

                // Unloading and then additively loading Game creates a fresh GameController, whose
                // Start reads the static selection again.
                SceneManager.UnloadSceneAsync("Game");
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }

        void LevelController_onComplete()
        {
            if (isRetrying) // Ignore when already retrying
            {
                return;
            }

            // Drawings are finalized and drawing is disabled before the view is told the level is
            // complete.
            if (SceneSingleton<DrawController>.Instance != null)
            {
                SceneSingleton<DrawController>.Instance.UpdateDrawings(true);
                SceneSingleton<DrawController>.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
            }

            // Setting isCompleted stops the timeout check in Update.
            isCompleted = true;
            view.OnCompleted();
        }

        void LevelController_onFailed()
        {
            if (isRetrying) // Ignore when already retrying
            {
                return;
            }
            // A failure always becomes a retry of the same level.
            Retry();
        }
    }
}
