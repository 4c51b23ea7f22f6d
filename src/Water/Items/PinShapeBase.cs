/*
 * Shared setup for pinned shapes. The fixed joint sits on this object, while the sprite and
 * rigidbody live on its first child. The saved mass and pivot are applied at start, on editor
 * reset and on inspector changes.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class PinShapeBase : Item
  {
    public SpriteRenderer spriteRenderer;
    public FixedJoint2D fixedJoint;
    public Rigidbody2D rb;
    public Data data;

    void Reset()
    {
      fixedJoint = GetComponent<FixedJoint2D>();
      
      // A freshly added component with no children leaves the sprite and body unset, so Start then
      // applies nothing.
      if (transform.childCount > 0)
      {
        spriteRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();
        rb = transform.GetChild(0).GetComponent<Rigidbody2D>();
      }

      data = new Data() { mass = 1f };
      Start();
    }

    void Start()
    {
      if (spriteRenderer == null) return;
      if (fixedJoint == null) return;
      if (rb == null) return;

      fixedJoint.connectedAnchor = data.pivot;
      rb.mass = data.mass;
      // A pivot of (0.5, 0) anchors the joint at (0.5, 0) and moves the child to (-0.5, 0).
      spriteRenderer.transform.localPosition = -data.pivot;
    }

    public override void OnDataUpdatedInEditor()
    {
      Start();
    }

    public override void Deserialize(string data)
    {
      this.data = JsonUtility.FromJson<Data>(data);
    }

    public override string Serialize()
    {
      return JsonUtility.ToJson(data);
    }

    [Serializable]
    public struct Data
    {
      public float mass;
      public Vector2 pivot;
    }
  }
}
