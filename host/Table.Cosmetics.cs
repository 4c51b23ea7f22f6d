// The cosmetics area of the scene table: the Cosmetic screen with its water item template, the cosmetic bundle
// promo, the gacha wheel and the gacha ball, and the menu's limited-bundle panels.
using UnityEngine;
using UnityEngine.UI;
using Water;

namespace Host
{
    public static partial class Table
    {
        // The limited bundles the menu offers, each shown by its water while its remote window runs.
        private static readonly string[] CosmeticBundles = { "dracula", "frankenstein", "pumpkin", "gingerbread", "grinch", "rudolph", "santa", "snowman" };

        static partial void RegisterCosmetics()
        {
            SceneTable.Scene("Cosmetic", CosmeticScene);
            SceneTable.Scene("CosmeticPromo", () => Blank.Root<CosmeticPromoController>());
            SceneTable.Scene("Gacha", GachaScene);
            SceneTable.Scene("GachaBall", GachaBallScene);
        }

        // The item template sits inactive in the screen (the controller activates each copy), its timer hidden.
        private static void CosmeticScene()
        {
            CosmeticController cosmetic = Blank.Root<CosmeticController>();
            cosmetic.itemPrefab.name = "Water Item";
            cosmetic.itemPrefab.panelTimer.SetActive(false);
            cosmetic.itemPrefab.gameObject.SetActive(false);
        }

        // The wheel carries the alternative artwork, one sprite for each free_prize.prize_type (0 and 1).
        private static void GachaScene()
        {
            GachaController gacha = Blank.Root<GachaController>();
            Object.DestroyImmediate(gacha.wheel.gameObject);
            GachaWheelAlternative wheel = Blank.Child<GachaWheelAlternative>(gacha, "Wheel");
            wheel.image = wheel.GetComponent<Image>();
            wheel.wheels = new[] { new Sprite { name = "wheel-0" }, new Sprite { name = "wheel-1" } };
            gacha.wheel = (RectTransform)wheel.transform;
        }

        // Seven balls in the box and three ball colours for the rewarded one.
        private static void GachaBallScene()
        {
            GachaBallController ball = Blank.Root<GachaBallController>();
            ball.gachaBalls = Blank.Children<RectTransform>(ball.gachaBox, "Ball", 7);
            ball.gachaBallSprites = new[] { new Sprite { name = "ball-0" }, new Sprite { name = "ball-1" }, new Sprite { name = "ball-2" } };
        }

        static partial void MainSceneCosmetics(MainController main)
        {
            main.cosmeticPromo = new PanelCosmeticPromo[CosmeticBundles.Length];
            for (int i = 0; i < CosmeticBundles.Length; i++)
            {
                PanelCosmeticPromo promo = Blank.Child<PanelCosmeticPromo>(main.canvas, "Panel Cosmetic Promo " + CosmeticBundles[i]);
                promo.cosmeticType = Cosmetics.Type.Water;
                promo.id = CosmeticBundles[i];
                promo.iapId = "bundle." + CosmeticBundles[i];
                main.cosmeticPromo[i] = promo;
            }
        }
    }
}
