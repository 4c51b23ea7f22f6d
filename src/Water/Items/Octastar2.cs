/*
 * Holds one custom string for this shape, serialized as JSON and exposed through GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Octastar2 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Null or empty text keeps whatever data is already set.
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
