/*
 * Turns pinwheel spin into power. Each frame, the absolute angle turned since the last frame is
 * added, so a change from 350 to 10 degrees counts as 20.
 */
using UnityEngine;

namespace Water.Items
{
  public class PinwheelPower1 : PowerGenerator
  {
	public Rigidbody2D rb;
    float lastRotation;

    void Start()
    {
      lastRotation = rb.rotation;
    }

    void Update()
    {
      if (rb.rotation != lastRotation)
      {
        float delta = Mathf.Abs(Mathf.DeltaAngle(lastRotation, rb.rotation));
        AddPower(delta);
        lastRotation = rb.rotation;
      }
    }
  }
}
