/*
 * A panel advertising a timed event: it resolves the event by id, shows a countdown and a progress
 * count, and opens the event popup scene on click. Start resolves the event and then sets
 * visibility, so the panel hides when the event has not started, has run out, or is completed.
 * Update refreshes the timer and the progress text each frame and skips either one when its text
 * field is unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    public class PanelEventPromo : MonoBehaviour
    {
        protected EventItem eventItem;

        public TextMeshProUGUI timerText;
        public TextMeshProUGUI progressText;

        public string id;
        public string popupSceneName;

        /// <summary>
        /// The name passed to the event's GetProgress to read the current value shown before the
        /// target.
        /// </summary>
        public string progressVariableName;

        protected virtual void Init()
        {
            if (string.IsNullOrEmpty(id))
                return;

            if (eventItem != null)
                return;

            eventItem = Events.GetEvent(id);
        }

        protected virtual void Start()
        {
            Init();
            UpdateVisibility();
        }

        public virtual void UpdateVisibility()
        {
            Init();

            if (eventItem == null)
                return;

            // All three conditions must hold; a null event leaves the active state unchanged.
            gameObject.SetActive(eventItem.IsEventStarted() && eventItem.GetEventDuration().Ticks > 0 && Events.IsCompleted(id) == false);
        }

        private void Update()
        {
            if (eventItem == null)
                return;

            if (timerText != null)
            {
                System.TimeSpan duration = eventItem.GetEventDuration();
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                // Remaining whole seconds, clamped at zero. Over a day only the day count shows,
                // e.g. 93784 s gives "1 Day(s)". Otherwise the time is zero-padded h:m:s, e.g.
                // 3725 s gives "01:02:05".
                long totalSeconds = System.Convert.ToInt64(Mathf.Max(0, duration.Ticks / System.TimeSpan.TicksPerSecond));
                long days = (totalSeconds / 86400);
                long hours = (totalSeconds / 3600) % 24;
                long minutes = (totalSeconds % 3600) / 60;
                long seconds = totalSeconds % 60;

                if (days > 0)
                {
                    builder.Append(days);
                    builder.Append(" Day(s)");
                }
                else
                {
                    if (hours < 10)
                        builder.Append("0");
                    builder.Append(hours);
                    builder.Append(":");
                    if (minutes < 10)
                        builder.Append("0");
                    builder.Append(minutes);
                    builder.Append(":");
                    if (seconds < 10)
                        builder.Append("0");
                    builder.Append(seconds);
                }

                timerText.text = builder.ToString();
            }

            if (progressText != null)
            {
                // Shows current progress over the target, e.g. "3/10".
                progressText.text = eventItem.GetProgress(progressVariableName) + "/" + eventItem.targetValue;
            }
        }

        public void OnClick()
        {
            // Loads additively, so this scene stays loaded under the popup.
            SceneManager.LoadScene(popupSceneName, LoadSceneMode.Additive);
        }
    }
}
