/*
 * Checks a challenge where every pipe opens when the simulation starts and the glasses are watched
 * each frame. A glass volume change or water left in a pipe resets the simulation timer. The level
 * completes when every glass is simulated and smiling. It fails when some glass is no longer
 * simulated, or when a glass is not smiling while no drops remain and the pipes are empty. Each
 * failure increments WinterFlowView.retryCount.
 */
using System;
using System.Collections.Generic;
using Five;
using Water.Flows.Views;
using Water.Items;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace Water
{
	namespace Flows
	{
		public class ValentineFlow : BaseFlow
		{
			float[] lastGlassesVolume;
			bool isAllPipeEmpty;
			bool isGlassVolumeChanged;

			List<Pipe> pipes = new List<Pipe>();
			List<Glass> glasses = new List<Glass>();

			public ValentineFlow()
			{
			}
			public bool IsAllPipeEmpty { get { return isAllPipeEmpty; } }
			public bool IsGlassVolumeChanged { get { return isGlassVolumeChanged; } }

			public override void OnInitialized()
			{
				base.OnInitialized();
				Singleton<AppController>.Instance.LogPlayChallengeEvent();
			}
			public override void OnItemSpawned(Items.Item item)
			{
				if (item.name == "Pipe")
					pipes.Add(item as Pipe);
				else if (item.name == "Glass")
					glasses.Add(item as Glass);
			}
			public override void OnSimulationStarted()
			{
				for (int i = 0; i < pipes.Count; i++)
					pipes[i].Open();
				// The array is sized here, so OnUpdate must not run with glasses present before
				// OnSimulationStarted.
				lastGlassesVolume = new float[glasses.Count];
			}
			public override State OnUpdate()
			{
				if (glasses.Count > 0)
				{
					int completedCount = 0;
					bool completed = true;

					isGlassVolumeChanged = false;
					for (int i = 0; i < glasses.Count; i++)
					{
						// Counts glasses whose rigidbody is still simulated. Any count below
						// glasses.Count fails the level at once.
						if (glasses[i].rb.simulated)
							completedCount++;

						if (!glasses[i].IsSmiling)
							completed = false;

						if (lastGlassesVolume[i] != glasses[i].Volume)
						{
							lastGlassesVolume[i] = glasses[i].Volume;
							isGlassVolumeChanged = true;
							SceneSingleton<GameController>.Instance.TryToResetSimulationTimer();
						}
					}
					isAllPipeEmpty = true;
					for (int i = 0; i < pipes.Count; i++)
					{
						if (pipes[i].waterCount > 0)
						{
							isAllPipeEmpty = false;
							SceneSingleton<GameController>.Instance.TryToResetSimulationTimer();
						}
					}
					if (completedCount == glasses.Count)
					{
						if (completed)
							return State.Completed;

						if (!completed && WaterDrop.Count == 0 && isAllPipeEmpty)
						{
							WinterFlowView.retryCount++;
							return State.Failed;
						}
					}
					else
					{
						WinterFlowView.retryCount++;
						return State.Failed;
					}

				}
				return State.Progress;
			}
			public override string GetThumbnailPrefix()
			{
				return string.Empty;
			}
			/// <summary>
			/// This flow always awards three stars and uses an empty thumbnail prefix.
			/// </summary>
			public override int GetStarReceived()
			{
				return 3;
			}
		}
	}
}
