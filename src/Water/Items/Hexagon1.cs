/*
 * Shape piece whose one saved setting is a custom string, kept as JSON and handed out through
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Hexagon1 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // An empty string keeps the current data instead of being parsed.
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
