/*
 * Board hung on a fixed joint. Its saved size, mass and pivot are pushed into its sprite, box
 * collider, rigidbody and joint at start, on editor reset and whenever inspector values change.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class PinBoard1 : Item
  {
    public SpriteRenderer spriteRenderer;
    public FixedJoint2D fixedJoint;
    public Rigidbody2D rb;
    public BoxCollider2D boxCollider;
    public Data data;

    void Reset()
    {
      spriteRenderer = GetComponent<SpriteRenderer>();
      fixedJoint = GetComponent<FixedJoint2D>();
      boxCollider = GetComponent<BoxCollider2D>();
      data = new Data() { mass = 1f };

      Start();
    }
    
    void Start()
    {
      // All four references are required. Reset fills three of them but not rb, so nothing is
      // applied until rb is assigned.
      if (spriteRenderer == null) return;
      if (fixedJoint == null) return;
      if (rb == null) return;
      if (boxCollider == null) return;

      spriteRenderer.size = data.size;
      fixedJoint.connectedAnchor = data.pivot;
      rb.mass = data.mass;
      boxCollider.size = data.size;
      // The sprite's transform is offset by the negated pivot, so a pivot of (1, 0) anchors the
      // joint at (1, 0) and places that transform at (-1, 0).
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
      public Vector2 size;
      public Vector2 pivot;
    }
  }
}
