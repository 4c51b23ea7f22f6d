/*
 * Draws a burst of light rays as a UI graphic and keeps spinning it. The mesh is a fan of thin
 * triangles that fade from an opaque centre to a transparent rim. OnEnable starts a rotation
 * coroutine and, in play mode with intro set, a second coroutine that grows the burst from zero
 * scale. updateType picks scaled or unscaled time for both, so the burst can still move while the
 * game is paused.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Five
{
	[ExecuteInEditMode]
	public class SpinningLight : Graphic
	{
		public enum UpdateType { Normal, UnscaledTime }
		public UpdateType updateType;
		public int segmentCount;
		public float lightFactor;
		public float velocity;
		public bool intro;
		public float introDuration;

		private void Reset()
		{
			segmentCount = 30;
			lightFactor = 0f;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Only start intro animation when the game is in play mode
			if (intro && Application.isPlaying)
		    {
		        StartCoroutine(IntroCoroutine());
		    }

			StartCoroutine(UpdateCoroutine());
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			base.OnPopulateMesh(vh);

			// Vertex 0 is the opaque centre, and each segment adds two transparent rim vertices,
			// giving 1 + 2 * segmentCount vertices in all.
			vh.Clear();

			UIVertex vert = UIVertex.simpleVert;
			vert.position = Vector3.zero;
			vert.color = color;
			vert.uv0 = new Vector2(0, 1);
			vh.AddVert(vert);

			int offset = 0;

			for (int i = 0; i < segmentCount; i++)
            {
				// At step i the offset is 2i, so the triangle joins the centre to the two rim
				// vertices added just below; the indices point ahead to them.
				vh.AddTriangle(0, 1 + offset, 2 + offset);

				// Rays are 2π/segmentCount apart and each spans lightFactor radians. With 30
				// segments they sit 12° apart, starting straight up on an ellipse sized by
				// sizeDelta. With lightFactor 0 both rim vertices coincide, so the rays have no
				// area.
				var delta = 2 * Mathf.PI / segmentCount * i;
				vert.position = new Vector3(Mathf.Sin(delta - lightFactor / 2) * rectTransform.sizeDelta.x / 2, Mathf.Cos(delta - lightFactor / 2) * rectTransform.sizeDelta.y / 2);
                vert.color = new Color(color.r, color.g, color.b, 0);
                vert.uv0 = new Vector2(1f, 0f);
                vh.AddVert(vert);

                offset++;

                delta = 2 * Mathf.PI / segmentCount  * i;
                vert.position = new Vector3(Mathf.Sin(delta + lightFactor / 2) * rectTransform.sizeDelta.x / 2, Mathf.Cos(delta + lightFactor / 2) * rectTransform.sizeDelta.y / 2);
                vert.color = new Color(color.r, color.g, color.b, 0);
                vert.uv0 = new Vector2(1f, 0f);
                vh.AddVert(vert);

                offset++;
			}
		}

		IEnumerator IntroCoroutine()
	    {
            rectTransform.localScale = Vector3.zero;

			float timebase = 0f;

			// Scale grows linearly, reaching half size at introDuration / 2. If introDuration is
			// zero or less, the loop is skipped and the scale is set straight to one.
			while (timebase < introDuration)
			{
				rectTransform.localScale = Vector3.one * timebase / introDuration;

				if (updateType == UpdateType.Normal)
				{
					timebase += Time.deltaTime;
					yield return null;
				}
				else if (updateType == UpdateType.UnscaledTime)
				{
					timebase += Time.unscaledDeltaTime;
					yield return null;
				}
			}

			rectTransform.localScale = Vector3.one;
	    }

	    IEnumerator UpdateCoroutine()
		{
			while (true)
			{
				var deltaTime = Time.deltaTime;
				
				if (updateType == UpdateType.UnscaledTime)
				{
					deltaTime = Time.unscaledDeltaTime;
				}

				if (Application.isPlaying)
				{
					// velocity is in degrees per second about z. In edit mode the loop keeps
					// running but never rotates.
					rectTransform.Rotate(new Vector3(0, 0, velocity * deltaTime));
				}

				if (updateType == UpdateType.Normal)
				{
					yield return null;
				}
				else if (updateType == UpdateType.UnscaledTime)
				{
					yield return null;
				}
			}
		}
	}
}
