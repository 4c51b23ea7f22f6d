/*
 * Yield helpers for coroutines. The fixed-update and end-of-frame waits are shared static
 * instances, reused on every call.
 */
using UnityEngine;

namespace Five
{
	/// <summary>
	/// Could use in StartCoroutine statement to reduce alloc
	/// eg: yield return Wait.ForRealTime(0.5f);
	/// </summary>
	public sealed class Wait
	{
		private static WaitForFixedUpdate forFixedUpdate = new WaitForFixedUpdate();
		private static WaitForEndOfFrame forEndOfFrame = new WaitForEndOfFrame();

		public static WaitForFixedUpdate ForFixedUpdate
		{
			get { return forFixedUpdate; }
		}

		public static WaitForEndOfFrame ForEndOfFrame
		{
			get { return forEndOfFrame; }
		}

		/// <summary>
		/// Timed waits carry their own duration, so each call allocates a new instance.
		/// </summary>
		public static WaitForSeconds For(float seconds)
		{
			return new WaitForSeconds(seconds);
		}

		public static WaitForSecondsRealtime ForRealTime(float seconds)
		{
			return new WaitForSecondsRealtime(seconds);
		}
	}
}
