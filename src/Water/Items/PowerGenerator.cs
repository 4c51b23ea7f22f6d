/*
 * Keeps a running power total that AddPower increases and ResetPower sets to zero. Only the
 * maxPower setting is saved as JSON, so the accumulated total is never written out.
 */
using System;
using UnityEngine;

namespace Water.Items
{
  public class PowerGenerator : Item
  {
    [Serializable]
    public struct Data
    {
      public float maxPower;
    }

    float power;
    public Data data = new Data();

    public float Power { get { return power; } }
    public void ResetPower() { power = 0; }
    public float AddPower(float p) { power += p; return power; }

    public override void Deserialize(string data)
    {
      this.data = JsonUtility.FromJson<Data>(data);
    }

    public override string Serialize()
    {
      return JsonUtility.ToJson(data);
    }
  }
}
