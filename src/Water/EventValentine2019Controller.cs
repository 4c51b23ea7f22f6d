/*
 * Drives the Valentine event challenge screen. Each frame it shows progress against the event's
 * target value and compares the current time in whole seconds with the event's stored "timestamp"
 * progress. Within a day of that timestamp it hides buttonPlay and shows panelNext with an
 * HH:MM:SS countdown; after a day it swaps them back. NextChallenge plays a rewarded ad, and the
 * ad's callback clears the timestamp and starts the next challenge.
 */
using Five;
using TMPro;
using UnityEngine;

namespace Water
{
    public class EventValentine2019Controller : MonoBehaviour
    {
        private string eventId;

        public RectTransform panelNext;
        public RectTransform panelReward;
        public RectTransform buttonPlay;

        public TextMeshProUGUI timerText;
        public TextMeshProUGUI progressText;

        private void Start()
        {
            // The event id comes from the scene's EventChallengeController, so that controller
            // must exist before Start runs.
            eventId = SceneSingleton<EventChallengeController>.Instance.eventId;

            if (Events.GetProgress(eventId, "level") == 0)
            {
                panelReward.gameObject.SetActive(true);
                panelNext.gameObject.SetActive(false);
            }
            else
            {
                panelReward.gameObject.SetActive(false);
            }

            // Whatever Start sets for panelNext and buttonPlay is replaced by the first Update,
            // which picks them from the timestamp.
            panelNext.gameObject.SetActive(false);
            buttonPlay.gameObject.SetActive(true);
        }

        private void Update()
        {
            // 86400(s) = 1(d)
            int target = 86400;

            progressText.text = Events.GetProgress(eventId, "level") + "/" + Events.GetEvent(eventId).targetValue;

            // This counts seconds from DateTime.MinValue, since Ticks count from year 1. The
            // stored timestamp must use the same scale for delta to mean elapsed seconds.
            long now = System.DateTime.UtcNow.Ticks / System.TimeSpan.TicksPerSecond;
            long start = Events.GetEvent(eventId).GetProgressLong("timestamp");

            long delta = now - start;

            if (delta < target)
            {
                panelNext.gameObject.SetActive(true);
                buttonPlay.gameObject.SetActive(false);
            }
            else
            {
                panelNext.gameObject.SetActive(false);
                buttonPlay.gameObject.SetActive(true);
            }

            if (panelNext.gameObject.activeSelf)
            {
                var sb = new System.Text.StringBuilder();

                // Example: delta = 3661 gives timeLeft = 82739, so hours = 22, minutes = 3539 / 60
                // = 58 and seconds = 59, and the text reads "22:58:59". Max clamps a negative
                // remainder to 0.
                long timeLeft = System.Convert.ToInt64(Mathf.Max(0, target - delta));

                long hours = timeLeft / 3600;
                long minutes = (timeLeft % 3600) / 60;
                long seconds = timeLeft % 60;

                if (hours < 10)
                {
                    sb.Append("0");
                }

                sb.Append(hours);
                sb.Append(":");

                if (minutes < 10)
                {
                    sb.Append("0");
                }

                sb.Append(minutes);
                sb.Append(":");

                if (seconds < 10)
                {
                    sb.Append("0");
                }
                sb.Append(seconds);

                timerText.text = sb.ToString();
            }
        }

        public void NextChallenge()
        {
            AppController.Instance.ShowRewardedAd(() => 
            {
                // Setting the timestamp to 0 makes delta larger than a day on the next Update, so
                // the countdown gives way to buttonPlay.
                Events.GetEvent(eventId).SetProgressLong("timestamp", 0);
                SceneSingleton<EventChallengeController>.Instance.Play();
            },
            "valentine2019");
        }
    }
}
