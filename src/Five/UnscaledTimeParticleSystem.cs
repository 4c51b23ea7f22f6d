/*
 * Advances the sibling ParticleSystem by unscaled delta time every frame, so its particles keep
 * moving while Time.timeScale is zero.
 */
using System.Collections;
using UnityEngine;

namespace Five
{
	/// <summary>
	/// Particle effect plays in time scale zero
	/// </summary>
	[RequireComponent(typeof(ParticleSystem))]
	public sealed class UnscaledTimeParticleSystem : MonoBehaviour
	{
		private ParticleSystem particles;

		private void OnEnable()
		{
			StartCoroutine(UpdateCoroutine());
		}

		IEnumerator UpdateCoroutine()
		{
			while (true)
			{
				if (particles == null)
				{
					particles = GetComponent<ParticleSystem>();
				}

				// With restart false, simulation continues from the current state.
				particles.Simulate(Time.unscaledDeltaTime, true, false);
				yield return null;
			}
		}
	}
}
