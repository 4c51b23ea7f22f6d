using System;
using Five;
using Albeza;
using Water.Flows.Views;
using Water.Items;
using UnityEngine.SceneManagement;
using UnityEngine;
using DG.Tweening;

namespace Water
{
	namespace Flows
	{
		public class PreciseFlow : BaseFlow
		{
			const float EvaluationDuration = 4;

			Glass glass;
			Pipe pipe;
			public static int currentLevel = 1;
			public static int currentLives = 3;
			float lastVolume, timer;
			bool isOpened, isLosing;

			public static void ResetProgress()
			{
				currentLevel = 1;
				ResetLives();
			}
			public static void ResetLives()
			{
				currentLives = 3;
			}
			public override void OnInitialized()
			{
				SceneSingleton<DrawController>.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
				SceneSingleton<GameController>.Instance.DisableTimer();
				Singleton<AppController>.Instance.LogPlayChallengeEvent();
				timer = EvaluationDuration;
			}
			public override void OnReady()
			{
				SceneSingleton<LevelController>.Instance.StartSimulation();
				var view = (PreciseFlowView)SceneSingleton<GameController>.Instance.View;
				view.glassPosition = Camera.main.WorldToScreenPoint(glass.transform.position);

				Vector3 position = glass.transform.position;
				position -= Vector3.up * glass.GetComponent<SpriteRenderer>().sprite.bounds.extents.y;

				var newGlass = GameObject.Instantiate<Glass>(Resources.Load<Glass>("Items/Challenges/PreciseGlass" + Mathf.Clamp(currentLevel, 1, Singleton<AppController>.Instance.GetLevelCount("precise"))));
				newGlass.transform.position = position + Vector3.up * newGlass.GetComponent<SpriteRenderer>().sprite.bounds.extents.y;
				newGlass.data = new Glass.Data
				{
					disableTheme = true,
					manualSmile = true
				};
				newGlass.transform.SetParent(glass.transform.parent);
				UnityEngine.Object.Destroy(glass.gameObject);
				glass = newGlass;
			}
			public override void OnItemSpawned(Items.Item item)
			{
				if (item.name == "Pipe")
					pipe = item as Pipe;
				else if (item.name == "Glass")
				{
					glass = item as Glass;
					glass.data = new Glass.Data
					{
						disableTheme = true,
						manualSmile = true
					};
				}
				var hotItem = item as HotItem;
				if (hotItem != null)
					hotItem.onContact.AddListener(HotItem_onContact);
			}
			bool IsPointerOverGameObject()
			{
#if UNITY_EDITOR
                return false;
#else
				return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(0);
#endif
			}
			public override State OnUpdate()
			{
				var view = (PreciseFlowView)SceneSingleton<GameController>.Instance.View;
				if (!isOpened && Input.GetMouseButtonDown(0))
				{
					if (!IsPointerOverGameObject())
					{
						pipe.Open();
						isOpened = true;
						view.HideTutorial();
					}
				}
				if (isOpened)
				{
					if (Input.GetMouseButtonUp(0))
						pipe.Close();

					if (glass.Volume > 0)
					{
						if (lastVolume != glass.Volume)
						{
							timer = 0;
							lastVolume = glass.Volume;
						}
						else
						{
							timer += Time.deltaTime;

						}
						float currentTimer = Mathf.Max(0, EvaluationDuration - timer);
						if (currentTimer <= (EvaluationDuration - 1) && !glass.IsSmiling)
						{
							view.UpdateTimer(currentTimer);
						}
						else
						{
							view.HideTimer();
						}
						if (currentTimer <= 0)
						{
							view.HideTimer();
							if (glass.Volume >= 1 && !isLosing)
							{
								if (!glass.IsSmiling)
								{
									glass.ForceSmile();

									view.HideTimer();
									Singleton<AppController>.Instance.CompleteLevel("precise", 1, currentLevel);
									return State.Completed;
								}
							}
							else
							{
								Lose();
							}
						}
					}
				}
				return State.Progress;
			}
			public void HotItem_onContact(GameObject go)
			{
				if (SceneSingleton<GameController>.Instance.IsCompleted) return;
				if (go.CompareTag("Drop"))
					Lose();
			}
			void Lose()
			{
				if (isLosing) return;
				isLosing = true;
				currentLives--;
				if (currentLives <= 0)
				{
					Singleton<AlbezaController>.Instance.DisableInput();
					PanelFade.Show(delegate
					{
						PanelFade.Hide();
						Singleton<AlbezaController>.Instance.EnableInput();
						Singleton<AppController>.Instance.ClearSpawnedObjects();
						SceneSingleton<LevelController>.Instance.gameObject.SetActive(false);

						var view = (PreciseFlowView)SceneSingleton<GameController>.Instance.View;
						view.HideTimer();
						view.ShowRevive();
					});
				}
				else if (!SceneSingleton<GameController>.Instance.IsRetrying)
					SceneSingleton<GameController>.Instance.Retry();
			}
		}
	}
}
