/*
 * Decides the outcome of a water level each frame. Pipes and glasses are collected by name as they
 * spawn, every pipe opens when simulation starts, and OnUpdate inspects them. The level completes
 * when every glass is simulated and smiling, and fails when any glass is not simulated, or when no
 * drops remain and all pipes are empty without every glass smiling; each failure raises
 * WinterFlowView.retryCount. A glass volume change or water still in a pipe asks GameController to
 * reset the simulation timer.
 */
using System.Collections.Generic;
using UnityEngine;
using Five;
using Water.Items;
using Water.Flows.Views;

namespace Water.Flows
{
	public class WinterFlow : BaseFlow
	{
		private List<Pipe> pipes = new List<Pipe>();
		private List<Glass> glasses = new List<Glass>();
		/// <summary>
		/// Sized in OnSimulationStarted; OnUpdate indexes it, so it needs that call first whenever
		/// glasses exist.
		/// </summary>
		private float[] lastGlassesVolume;
		public bool IsAllPipeEmpty { get; private set; }
		public bool IsGlassVolumeChanged { get; private set; }

		public override void OnInitialized()
		{
			base.OnInitialized();

			// Log play challenge
			Singleton<AppController>.Instance.LogPlayChallengeEvent();
		}

		public override void OnItemSpawned(Item item)
		{
			// Items are matched by name; other names are ignored.
			if (item.name == "Pipe") {
				pipes.Add(item as Pipe);
			} else if (item.name == "Glass") {
				glasses.Add(item as Glass);
			}
		}

		public override void OnSimulationStarted()
		{
			// Open all pipes
			for (int i = 0; i < pipes.Count; i++) {
				pipes[i].Open();
			}

			// Zero-filled, so any non-zero volume counts as a change on the first update.
			lastGlassesVolume = new float[glasses.Count];
		}

		public override State OnUpdate()
		{
			if (glasses.Count > 0) {
				var countAwake = 0;
				var smiling = true;

				IsGlassVolumeChanged = false;
				for (int i = 0; i < glasses.Count; i++) {
					if (glasses[i].rb.simulated) {
						countAwake++;
					}

					if (!glasses[i].IsSmiling) {
						smiling = false;
					}

					if (lastGlassesVolume[i] != glasses[i].Volume) {
						lastGlassesVolume[i] = glasses[i].Volume;
						IsGlassVolumeChanged = true;
						GameController.Instance.TryToResetSimulationTimer();
					}
				}

				IsAllPipeEmpty = true;
				for (int i = 0; i < pipes.Count; i++) {
					if (pipes[i].waterCount > 0) {
						IsAllPipeEmpty = false;
						GameController.Instance.TryToResetSimulationTimer();
					}
				}

				// E.g. with 3 glasses and only 2 simulated, the level fails at once.
				if (countAwake == glasses.Count) {
					if (smiling) {
						return State.Completed;
					} else if (WaterDrop.Count == 0 && IsAllPipeEmpty) {
						WinterFlowView.retryCount++;
						return State.Failed;
					}
				} else {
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

		public override int GetStarReceived()
		{
			return 3;
		}
	}
}
