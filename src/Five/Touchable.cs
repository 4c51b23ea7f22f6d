/*
 * A Graphic with an empty mesh draws nothing but still receives UI raycasts over its rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Five
{
	public sealed class Touchable : Graphic
	{
	    protected override void OnPopulateMesh(VertexHelper vh)
	    {
	        vh.Clear();
	    }
	}
}
