/*
 * Hot piece that uses HotItem's drop-to-steam contact handling unchanged.
 */
using UnityEngine;

namespace Water.Items
{
  public class HotLoveStatic1 : HotItem
  {
  }
}
