/*
 * Triangle piece carrying one custom string, saved and loaded as JSON and handed out via
 * GetCustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class Triangle4 : Item, ICustomData
  {
    public Data data;

    public override void Deserialize(string data)
    {
      // Empty text is ignored, so the data stays as it was.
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
