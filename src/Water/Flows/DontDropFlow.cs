/*
 * Runs the "dont_drop" challenge, in which the player removes physics items by touch and the first
 * removal starts the simulation. Hot items report contacts: touching a "Drop"-tagged object
 * retries the level, while touching a glass counts that glass as reached. A disabled glass also
 * retries. Once every glass has been reached, OnUpdate runs a three-second countdown, then
 * completes the level and chooses the next one. Hint labels the items that carry custom data.
 */
using System.Collections.Generic;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows.Views;
using Water.Items;

namespace Water.Flows
{
    public class DontDropFlow : BaseFlow
    {
        /// <summary>
        /// Static, so its value outlives this flow instance. OnReady shows the hint when it is set,
        /// and completing the level clears it.
        /// </summary>
        public static bool showHintOnRetry = false;
        private const int EvaluationDuration = 3;
        private float completedTime;

        private readonly List<Glass> completedGlasses = new List<Glass>();
        private readonly List<Pipe> pipes = new List<Pipe>();
        private readonly List<Glass> glasses = new List<Glass>();
        private readonly List<Item> objects = new List<Item>();

        public List<Glass> Glasses => glasses;

        public override void OnInitialized()
        {
            GameController.Instance.DisableTimer();
            DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
            AppController.Instance.LogPlayChallengeEvent();
        }

        public override void OnReady()
        {
            if (showHintOnRetry)
            {
                Hint();
                (GameController.Instance.View as DontDropFlowView).MarkHintShown();
            }
        }

        public override void OnItemSpawned(Item item)
        {
            // Items are sorted by exact GameObject name. Pipes are opened as soon as they spawn
            // rather than when the simulation starts.
            if (item.name == "Pipe")
            {
                var pipe = item as Pipe;
                pipes.Add(pipe);
                pipe.Open();
            }
            else if (item.name == "Glass")
            {
                glasses.Add(item as Glass);
                item.GetComponent<Rigidbody2DStopper>().onDisabled.AddListener(Glass_onDisabled);

            }
            else
            {
                // Other items are kept only if they implement ICustomData, since Hint reads their
                // data.
                var data = item as ICustomData;
                if (data != null)
                {
                    objects.Add(item);
                }
            }
            
            // Whichever branch matched above, any item with a Rigidbody2D becomes removable by
            // touch.
            if (item.GetComponent<Rigidbody2D>() != null)
            {
                item.gameObject.AddComponent<RemoveOnTouch>().onRemoved.AddListener(Item_onRemoved);
            }

            var hotItem = item as HotItem;
            if (hotItem != null)
            {
                hotItem.onContact.AddListener(HotItem_onContact);
            }
        }

        public void Item_onRemoved()
        {
            // This runs on every removal, so the simulation starts with the first one.
            LevelController.Instance.StartSimulation();

            DontDropFlowView view = GameController.Instance.View as DontDropFlowView;
            view.HideTutorial();
            view.PlayPopSound();
        }

        public void HotItem_onContact(GameObject go)
        {
            if (GameController.Instance.IsCompleted)
            {
                return;
            }

            if (go.CompareTag("Drop"))
            {
                GameController.Instance.Retry();
            }
            else
            {
                var glass = go.GetComponent<Glass>();
                // A glass is counted at most once, however many contacts it gets, and entries are
                // never removed.
                if (glass != null && !completedGlasses.Contains(glass))
                {
                    completedGlasses.Add(glass);
                }
            }
        }

        public void Glass_onDisabled()
        {
            if (GameController.Instance.IsCompleted)
            {
                return;
            }

            GameController.Instance.Retry();
        }

        public override State OnUpdate()
        {
            // With no glasses both counts are zero, so the countdown runs from the start. Since
            // completedGlasses only grows, completedTime is never reset once all glasses are
            // counted.
            if (completedGlasses.Count == glasses.Count)
            {
                completedTime += Time.deltaTime;

                // Example: at 1.2 s accumulated the view shows 1.8 left. At 3 s or more every
                // glass smiles, the timer hides and the level is completed.
                if (completedTime >= EvaluationDuration)
                {
                    for (int i = 0; i < glasses.Count; i++)
                    {
                        glasses[i].ForceSmile();
                    }
                    
                    (GameController.Instance.View as DontDropFlowView).HideTimer();

                    AppController.Instance.CompleteLevel("dont_drop", GameController.Instance.CurrentLevel);
                    AppController.Instance.ChooseLevel("dont_drop", GameController.Instance.CurrentLevel + 1);
                    
                    showHintOnRetry = false;
                
                    return State.Completed;
                }
                else
                {
                    (GameController.Instance.View as DontDropFlowView).UpdateTimer(EvaluationDuration - completedTime);
                }
            }

            return State.Progress;
        }

        /// <summary>
        /// Puts a Label prefab at the origin of each live custom-data item, showing its non-empty
        /// data, and reports whether any label was added. Unity's null check also skips destroyed
        /// items.
        /// </summary>
        public bool Hint()
        {
            int addedLabelCount = 0;
            for(int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null)
                {
                    string customData = (objects[i] as ICustomData).GetCustomData();

                    if (!string.IsNullOrEmpty(customData))
                    {
                        Label label = Object.Instantiate(Resources.Load<Label>("Items/Label"));
                        label.transform.SetParent(objects[i].transform);
                        label.transform.localPosition = Vector3.zero;

                        label.text.text = customData;

                        addedLabelCount++;
                    }

                }
            }

            return addedLabelCount > 0;
        }
    }
}
