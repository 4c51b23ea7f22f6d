/*
 * Fits an orthographic camera so the whole viewSize rectangle stays visible on any screen aspect.
 * It refits on enable, on inspector changes and on every gizmo draw, so the editor view stays
 * current. It also draws the target rectangle as a green gizmo.
 */
using UnityEngine;

namespace Albeza
{
	/// <summary>
	/// Camera Extension
	/// fit for every device, screen aspect
	/// </summary>
	[ExecuteInEditMode]
	public class CameraEx : Five.Singleton<CameraEx>
	{
		public Vector2 viewSize = new Vector2(10f, 10f);

		private Camera targetCamera;

		public Camera Camera
		{
			get
			{
				return targetCamera;
			}
		}

		protected override void Awake()
		{
			// Outside play mode the base Awake is skipped.
			if (!Application.isPlaying)
			{
		    	return ;
		    }

		    base.Awake();
		}

		private void OnEnable()
		{
			Apply();
		}

		private void OnValidate()
		{
		    Apply();
		}

		private void OnDrawGizmos()
		{
		    Apply();

		    Gizmos.color = Color.green;
		    Gizmos.DrawWireCube(transform.position, new Vector3(viewSize.x, viewSize.y, 0.1f));
		}

		public void Apply()
		{
            // Does nothing while the object's scene has no root objects.
            if (gameObject.scene.rootCount == 0) return;

			if (targetCamera == null) targetCamera = GetComponent<Camera>();
			if (targetCamera == null) return;

            var screenAspect = targetCamera.aspect;
            var viewAspect = viewSize.x / viewSize.y;

            // On a screen narrower than the view, the orthographic size works out to viewSize.x /
            // (2 * aspect), so the width fits. For example, a 10x10 view at aspect 0.5 gets size
            // 10. Otherwise it is viewSize.y / 2, so the height fits.
            if (screenAspect < viewAspect)
            {
                targetCamera.orthographicSize =  viewSize.y * viewAspect * (1f / targetCamera.aspect) * 0.5f;
            }
            else
            {
                targetCamera.orthographicSize =  viewSize.y * screenAspect * (1f / targetCamera.aspect) * 0.5f;
            }
		}
	}
}
