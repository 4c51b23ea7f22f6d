/*
 * Destroys its object when a mouse press lands on its 2D collider, invoking onRemoved first.
 */
using UnityEngine;
using UnityEngine.Events;
using Five;

namespace Water
{
	public class RemoveOnTouch : MonoBehaviour
	{
		public UnityEvent onRemoved = new UnityEvent();

		void OnDestroy()
		{
			// Clears listeners on destruction; the invoke in Update has already run by then.
			onRemoved.RemoveAllListeners();
		}

		void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				Vector2 origin = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();
				// A zero-direction ray reports a collider overlapping the point itself; only one
				// hit is returned, so another collider at that point may be reported instead.
				RaycastHit2D hit = Physics2D.Raycast(origin, Vector2.zero);

				if (hit.collider != null)
				{
					if (hit.collider.gameObject == gameObject)
					{
						onRemoved.Invoke();

						Destroy(gameObject);
					}
				}
			}
		}
	}
}
