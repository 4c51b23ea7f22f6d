/*
 * Plain pinwheel piece; only its transform is saved and loaded.
 */
using UnityEngine;

namespace Water.Items
{
  public class Pinwheel : Item
  {
  }
}
