/*
 * Hot board whose saved size is applied to both its sprite and its box collider at start, when the
 * component is added in the editor, and whenever inspector values change.
 */
using System;
using UnityEngine;

namespace Water.Items
{  
  public class HotBoardStatic : HotItem
  {
    public SpriteRenderer spriteRenderer;
    public BoxCollider2D boxCollider;
    public Data data;

    void Reset()
    {
      spriteRenderer = GetComponent<SpriteRenderer>();
      boxCollider = GetComponent<BoxCollider2D>();

      // Reset runs when the component is added or reset in the editor, so the size is applied
      // right after the references are found.
      Start();
    }
    
    void Start()
    {
      if (spriteRenderer == null) return;
      if (boxCollider == null) return;

      spriteRenderer.size = data.size;
      boxCollider.size = data.size;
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
      public Vector2 size;
    }
  }
}
