/*
 * Item subclass with no members of its own; all behaviour is inherited from Item.
 */
using UnityEngine;

namespace Water.Items
{
    public class EllipseStatic1 : Item
    {
    }
}
