/*
 * Runs a challenge where pipes open when the simulation starts and pinwheel generators feed a
 * power bar on the TurnOnFlowView. Drawing is switched off once a draw ends. Each update sums
 * generator power against the summed maxPower and sets every light bulb's mood from the ratio,
 * always returning State.Progress.
 */
using System;
using System.Collections.Generic;
using Five;
using Water.Flows.Views;
using Water.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
	namespace Flows
	{
		public class TurnOnFlow : BaseFlow
		{
			List<LightBulb> lightBulbs = new List<LightBulb>();
			List<Pipe> pipes = new List<Pipe>();
			List<PowerGenerator> powerGenerators = new List<PowerGenerator>();
			float maxPower;
			float lastPower = -1;
            public Slider energyBar;

			public TurnOnFlow()
			{

			}
			public override void OnItemSpawned(Items.Item item)
			{
				if (item.name == "Pipe")
					pipes.Add(item as Pipe);
				if (item.name == "LightBulb")
					lightBulbs.Add(item as LightBulb);
                var powerGen = item as PinwheelPower1;
				if (powerGen != null)
				{
					powerGenerators.Add(powerGen);
					// Only PinwheelPower1 items add to maxPower, which becomes the bar's maximum.
					maxPower += powerGen.data.maxPower;
				}
			}
			public override void OnInitialized()
			{
				SceneSingleton<DrawController>.Instance.onDrawEnded.AddListener(DrawController_onDrawEnded);
			}
			void DrawController_onDrawEnded()
			{
				SceneSingleton<DrawController>.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
			}
			public override void OnSimulationStarted()
			{
				for (int i = 0; i < pipes.Count; i++)
					pipes[i].Open();
			}
			public override State OnUpdate()
			{
				var view = (TurnOnFlowView)SceneSingleton<GameController>.Instance.View;
				view.powerBar.maxValue = maxPower;
				float power = 0;
				for (int i = 0; i < powerGenerators.Count; i++)
					power += powerGenerators[i].Power;
				// Any change in total power resets the simulation timer. lastPower starts at -1,
				// so the first update always counts as a change.
				if (lastPower != power)
				{
					SceneSingleton<GameController>.Instance.TryToResetSimulationTimer();
					lastPower = power;
				}
				view.powerBar.value = power;

				float powerRatio = power / view.powerBar.maxValue;
				for (int j = 0; j < lightBulbs.Count; j++)
				{
					// Example with a max of 10: power 5 gives 0.5 and sad, 8 gives excited, and 10
					// gives happy.
					if (powerRatio <= 0.5f)
						lightBulbs[j].ForceSad();
					else if (powerRatio < 1)
						lightBulbs[j].ForceExcited();
					else
						lightBulbs[j].ForceHappy();
				}
				return State.Progress;
			}
		}
	}
}
