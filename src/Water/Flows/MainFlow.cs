/*
 * Runs the main levels. Pipes open when the simulation starts, and each frame OnUpdate judges the
 * glasses. The level completes when every glass is still simulated and smiling. It fails when a
 * glass has stopped being simulated, or when not all glasses smile, no water drops remain and
 * every pipe is empty. A glass volume change or a pipe still holding water asks GameController to
 * reset its simulation timer, and stars come from the share of level ink left unused.
 */
using System;
using System.Collections.Generic;
using Five;
using Albeza;
using UnityEngine;
using Water.Flows.Views;
using Water.Items;
using System.Linq;

namespace Water.Flows
{
    public class MainFlow : BaseFlow
    {
        private readonly List<Pipe> pipes = new List<Pipe>();
        private readonly List<Glass> glasses = new List<Glass>();
        private float[] lastGlassesVolume;

        private bool isAllPipeEmpty;
        private bool isGlassVolumeChanged;
        
        public bool IsAllPipeEmpty => isAllPipeEmpty;
        public bool IsGlassVolumeChanged => isGlassVolumeChanged;

        public override void OnDeserialized()
        {
            try
            {
                // The remote value is a comma-separated list of level numbers matched as exact
                // strings, so "3, 7" matches level 3 but not 7. Any error is logged rather than
                // thrown.
                string hintLevels = RemoteVars.Get<string>("tutorial_hint", "levels");
                string[] split = hintLevels.Split(',');
                long currentLevel = GameController.Instance.CurrentLevel;
                if (split.Contains(currentLevel.ToString()))
                {
                    DrawController.Instance.ShowTutorial();
                    Tracker.Instance.Log("player.tutorial." + currentLevel, Tracker.PayloadBasic());
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        public override void OnItemSpawned(Item item)
        {
            if (item.name == "Pipe")
            {
                pipes.Add(item as Pipe);
            }
            else if (item.name == "Glass")
            {
                glasses.Add(item as Glass);
            }
        }

        public override void OnSimulationStarted()
        {
            for (int i = 0; i < pipes.Count; i++)
            {
                pipes[i].Open();
            }

            // Sized to the glass count at this point. OnUpdate indexes it per glass, so
            // OnSimulationStarted must run before OnUpdate sees any glass.
            lastGlassesVolume = new float[glasses.Count];
        }

        public override State OnUpdate()
        {
            if (glasses.Count > 0)
            {
                // count the glasses still simulated (a fallen one is not)
                int simulatedGlassCount = 0;
                bool isAllSmileGlass = true;
                isGlassVolumeChanged = false;
                
                for (int i = 0; i < glasses.Count; i++)
                {
                    if (glasses[i].rb.simulated)
                    {
                        simulatedGlassCount++;
                    }

                    if (!glasses[i].IsSmiling)
                    {
                        isAllSmileGlass = false;
                    }

                    // The array starts at zero, so a glass already holding water reports a change
                    // on the first frame.
                    if (lastGlassesVolume[i] != glasses[i].Volume)
                    {
                        lastGlassesVolume[i] = glasses[i].Volume;
                        isGlassVolumeChanged = true;
                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }
                
                // empty pipe then reevaluate
                isAllPipeEmpty = true;
                for (int i = 0; i < pipes.Count; i++)
                {
                    if (pipes[i].waterCount > 0)
                    {
                        isAllPipeEmpty = false;
                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }
                
                // Example: three glasses with one fallen gives simulatedGlassCount 2 and fails at
                // once. With all three simulated and one not smiling, failure waits until no drops
                // remain and every pipe is empty.
                if (simulatedGlassCount == glasses.Count)
                {
                    if (isAllSmileGlass)
                    {
                        return State.Completed;
                    }
                    else if (!isAllSmileGlass && WaterDrop.Count == 0 && isAllPipeEmpty)
                    {
                        // Each failure increments the view's static retry counter before logging.
                        MainFlowView.retryCount++;
                        LogFailureEvent();
                        return State.Failed;
                    }
                }
                else
                {
                    MainFlowView.retryCount++;
                    LogFailureEvent();
                    return State.Failed;
                }
            }

            return State.Progress;
        }

        public void LogFailureEvent()
        {
            // log analytics event fail
            Tracker.Instance.Log("player.failLevel", Tracker.PayloadBasic(), AppController.PayloadFail(GameController.Instance.CurrentLevel));
        }

        public override string GetThumbnailPrefix()
        {
            return "thumbs_";
        }

        public override int GetStarReceived()
        {
            float inkTotal = 1;
            if (LevelController.Instance.Metadata != null)
            {
                inkTotal = LevelController.Instance.Metadata.data.ink;
            }

            float inkLeft = Mathf.Max(0, inkTotal - DrawController.Instance.InkUsed);

            // Example: 100 ink with 40 used leaves 0.6 of the total, giving 2 stars; above 0.66
            // gives 3, and 0.33 or less gives 1. Without metadata the total is 1.
            if (inkLeft / inkTotal > .66f) return 3;
            if (inkLeft / inkTotal > .33f) return 2;
            else return 1;
        }
    }
}
