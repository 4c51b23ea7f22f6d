/*
 * Moves its transform to sibling position index on Awake, also in edit mode.
 */
using UnityEngine;

namespace Five
{
	[ExecuteInEditMode]
	public sealed class UIOrder : MonoBehaviour
	{
		public int index;

		private void Awake()
		{
			transform.SetSiblingIndex(index);
		}
	}
}
