/*
 * Level-wide record saved as JSON alongside the pieces. It holds an ink amount and a list of
 * hints, each with a position, a rotation and a series of 2D points.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Metadata : Item
  {
    public Data data;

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
      public float ink;
      public Hint[] hints;
    }

    [Serializable]
    public struct Hint
    {
      public Vector3 position;
      public float rotation;
      public Vector2[] points;
    }
  }
}
