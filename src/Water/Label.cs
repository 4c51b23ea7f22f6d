/*
 * Level piece holding a TextMeshPro text; only its transform is saved.
 */
using UnityEngine;
using TMPro;

namespace Water
{
  public class Label : Items.Item
  {
    public TextMeshPro text;
  }
}
