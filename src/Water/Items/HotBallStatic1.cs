/*
 * Hot piece that uses HotItem's drop-to-steam contact handling unchanged.
 */
using UnityEngine;

namespace Water.Items
{
  public class HotBallStatic1 : HotItem
  {
  }
}
