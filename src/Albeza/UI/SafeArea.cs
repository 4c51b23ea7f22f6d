/*
 * Padding that AlbezaController keeps in step with the visible ad banner, for UI that must stay clear
 * of it.
 */
using UnityEngine;

namespace Albeza.UI
{
	public class SafeArea : MonoBehaviour
	{
		public static Rect globalSafeAreaPadding;
	}
}
