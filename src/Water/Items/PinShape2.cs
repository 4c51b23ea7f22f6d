/*
 * Pinned shape using PinShapeBase's joint, mass and pivot setup unchanged.
 */
using UnityEngine;

namespace Water.Items
{
  public class PinShape2 : PinShapeBase
  {
  }
}
