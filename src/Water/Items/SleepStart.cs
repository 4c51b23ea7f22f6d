/*
 * Holds a rigidbody kinematic from Start until Simulate releases it. If Simulate runs before
 * Start, rb is already set, so Start leaves the body released.
 */
using UnityEngine;

namespace Water.Items
{  
  [RequireComponent(typeof(Rigidbody2D))]
  public class SleepStart : MonoBehaviour
  {
    Rigidbody2D rb;

    void Start()
    {
      if (rb == null)
      {
        rb = GetComponent<Rigidbody2D>();
        rb.isKinematic = true;
      }
    }

    public void Simulate()
    {
      if (rb == null)
      {
        rb = GetComponent<Rigidbody2D>();
      }

      rb.isKinematic = false;
    }
  }
}
