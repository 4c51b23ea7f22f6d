/*
 * Star piece whose only saved setting is a custom string, kept as JSON and returned by
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Star1 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Empty input keeps the current data unchanged.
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
