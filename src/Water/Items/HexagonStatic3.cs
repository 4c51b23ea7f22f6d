/*
 * Plain level piece; only its transform is saved and loaded.
 */
using UnityEngine;

namespace Water.Items
{
  public class HexagonStatic3 : Item
  {
  }
}
