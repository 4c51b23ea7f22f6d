/*
 * Shows a hint path. SetData copies 2D points into the line renderer and fits the box collider
 * around their bounding box, padded by 0.1 and never smaller than 0.1 on either side.
 */
using Five;
using UnityEngine;

namespace Water
{
    public class Hint : MonoBehaviour
    {
        public LineRenderer lineRenderer;
        public BoxCollider2D boxCollider;

        public void SetData(Vector2[] points)
        {
            // The bounds start at the first point with zero size so the box hugs the points. With
            // no points, the bounds stay empty at the origin and the collider ends up 0.1 by 0.1.
            Bounds bounds = points.Length > 0 ? new Bounds(points[0].ToVector3(), Vector3.zero) : new Bounds();

            Vector3[] positions = new Vector3[points.Length]; // Convert to Vector3 for LineRenderer
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = points[i].ToVector3();

                bounds.Encapsulate(positions[i]);
            }

            lineRenderer.positionCount = positions.Length;
            lineRenderer.SetPositions(positions);

            boxCollider.offset = bounds.center;
            boxCollider.size = new Vector2(Mathf.Max(0.1f, bounds.size.x + 0.1f), Mathf.Max(0.1f, bounds.size.y + 0.1f)); // +0.1 to avoid cut edges
        }
    }
}
