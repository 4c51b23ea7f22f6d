/*
 * Shows the level counter and an empty power bar for the turn-on challenge. Each frame it shows or
 * hides a countdown panel, and on completion it blocks input for one second before calling Gacha.
 */
using UnityEngine;
using TMPro;
using Five;
using System.Collections;
using UnityEngine.UI;

namespace Water.Flows.Views
{
	public class TurnOnFlowView : BaseFlowView
	{
		public TextMeshProUGUI levelText;
		public RectTransform panelTimer;
		public TextMeshProUGUI panelTimerText;
		public Slider powerBar;

		public override void Initialize()
		{
			levelText.text = string.Format("{0}/{1}", SceneSingleton<GameController>.Instance.CurrentLevel, Singleton<AppController>.Instance.GetLevelCount("turn_on"));
			powerBar.value = 0f;
		}

		public void UpdateTimer(float time)
		{
			if (!panelTimer.gameObject.activeSelf)
			{
				panelTimer.gameObject.SetActive(true);
			}

			panelTimerText.text = Mathf.CeilToInt(time).ToString();
		}

		public void HideTimer()
		{
			panelTimer.gameObject.SetActive(false);
		}

		public override void OnCompleted()
		{
			StartCoroutine(ResultCoroutine());
		}

		private IEnumerator ResultCoroutine()
		{
			Singleton<Albeza.AlbezaController>.Instance.DisableInput();

			yield return Wait.For(1f);

			Singleton<Albeza.AlbezaController>.Instance.EnableInput();

			Gacha();
		}

		private void Update()
		{
			// The countdown shows only when remaining time is at or below
			// SimulationMinResetDuration while the level is simulated and not finished. Because
			// this runs every frame, it overrides any UpdateTimer or HideTimer call by the next
			// frame.
			if (SceneSingleton<GameController>.Instance.TimeRemaining <= SceneSingleton<GameController>.Instance.SimulationMinResetDuration && SceneSingleton<LevelController>.Instance.IsSimulated && !SceneSingleton<LevelController>.Instance.IsFinished)
			{
				panelTimer.gameObject.SetActive(true);
				panelTimerText.text = Mathf.CeilToInt(SceneSingleton<GameController>.Instance.TimeRemaining).ToString();
			}
			else
			{
				panelTimer.gameObject.SetActive(false);
			}
		}
	}
}
