/*
 * A glass skin: its tint, its sprite and the three face sprites, loaded from Resources by name.
 */
using UnityEngine;

namespace Water
{
    public class CosmeticGlass : CosmeticItem
    {
        public Color color;
        public string resourcesName;
        public string faceSad;
        public string faceHappy;
        public string faceExcited;

        public Sprite LoadGlassSprite()
        {
            return Resources.Load<Sprite>(AppController.ResourcesCosmeticsGlassPath + resourcesName);
        }

        public Sprite LoadFaceSadSprite()
        {
            return Resources.Load<Sprite>(AppController.ResourcesCosmeticsFacePath + faceSad);
        }

        public Sprite LoadFaceHappySprite()
        {
            return Resources.Load<Sprite>(AppController.ResourcesCosmeticsFacePath + faceHappy);
        }

        public Sprite LoadFaceExcitedSprite()
        {
            return Resources.Load<Sprite>(AppController.ResourcesCosmeticsFacePath + faceExcited);
        }
    }
}
