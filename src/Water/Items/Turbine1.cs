/*
 * Spins the object each frame by speed degrees per second and mirrors the arrow when the speed is
 * zero or above. LateUpdate resets the arrow's world rotation after the spin, so the arrow stays
 * upright while the body turns.
 */
using System;
using UnityEngine;

namespace Water.Items
{  
  public class Turbine1 : Item
  {
    public Transform arrow;

    [Header("Positive - Left, Negative - Right")]
    public Data data;
    
    void Update()
    {
      transform.Rotate(0f, 0f, data.speed * Time.deltaTime);

      if (data.speed >= 0)
        arrow.localScale = new Vector3(-1f, 1f, 1f);
      else
        arrow.localScale = Vector3.one;
    }

    void LateUpdate()
    {
      arrow.rotation = Quaternion.identity;
    }

    [Serializable]
    public struct Data
    {
      public float speed;

      public Data(float speed)
      {
        this.speed = speed;
      }
    }
  }
}
