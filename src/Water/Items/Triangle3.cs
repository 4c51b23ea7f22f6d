/*
 * Stores a single custom string for this triangle, written and read as JSON and returned by
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Triangle3 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Null or empty input skips parsing and keeps the existing value.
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
