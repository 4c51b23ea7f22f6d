/*
 * Stores a single custom string for this shape, written and read as JSON and exposed via
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Shape6 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Empty input is ignored, leaving the existing value in place.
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
