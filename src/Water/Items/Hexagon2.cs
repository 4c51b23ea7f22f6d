/*
 * Stores a single custom string for this shape, written and read as JSON and returned by
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Hexagon2 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Empty input is skipped, so the value set in the inspector stays in place.
      if (!string.IsNullOrEmpty(data))
        this.data = JsonUtility.FromJson<Data>(data);
    }

    public override string Serialize()
    {
      return JsonUtility.ToJson(data);
    }

    public string GetCustomData()
    {
      return data.customData;
    }

    [Serializable]
    public struct Data
    {
      public string customData;
    }
  }
}
