/*
 * Holds one custom string for this star, serialized as JSON and read through GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Star2 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Null or empty text skips parsing and keeps the existing value.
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
