/*
 * Shape piece carrying a single custom string, saved and loaded as JSON and read via
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Octastar3 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Parsing is skipped for empty input, keeping the existing value.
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
