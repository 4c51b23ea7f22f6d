/*
 * A pencil skin: its ink colour and its sprite, loaded from Resources by name.
 */
using UnityEngine;

namespace Water
{
    public class CosmeticPencil : CosmeticItem
    {
        public string resourcesName;
        public Color inkColor;

        public Sprite LoadSprite()
        {
            return Resources.Load<Sprite>(AppController.ResourcesCosmeticsPencilPath + resourcesName);
        }
    }
}
