/*
 * Triangle piece whose one saved setting is a custom string, stored as JSON and exposed by
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Triangle1 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // An empty string leaves the current data in place.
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
