/*
 * Returns its object to the spawner pool once duration seconds have passed since it was last
 * enabled; the countdown restarts on every enable.
 */
using UnityEngine;
using Five;

namespace Water
{
	public class ParticleTimer : MonoBehaviour
	{
		public float duration;

		private float currentDuration;

		void OnEnable()
		{
			currentDuration = duration;
		}

		void Update()
		{
			currentDuration -= Time.deltaTime;
			if (currentDuration <= 0)
			{
				SceneSingleton<Spawner>.Instance.UnSpawn(gameObject);
			}
		}
	}
}
