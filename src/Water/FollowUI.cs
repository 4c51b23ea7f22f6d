using UnityEngine;

namespace Water
{
	public class FollowUI : MonoBehaviour
	{
		public RectTransform rectTransform;
		public Vector3 offset;
		// Start is called before the first frame update
		void Start()
		{
			transform.position = Camera.main.ScreenToWorldPoint(rectTransform.position) + offset;
		}
	}
}
