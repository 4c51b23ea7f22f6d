// The scene table's challenge area: the level select screen, the challenge screens and the pieces the challenge levels
// (dont_drop, precise, turn_on, flip) are made of.
using UnityEngine;
using Water;
using Water.Flows.Views;
using Water.Items;

namespace Host
{
    public static partial class Table
    {
        static partial void RegisterChallenges()
        {
            SceneTable.Scene("Levels", LevelsScene);
            SceneTable.Prefab("Items/Glass", ChallengeGlass);
            SceneTable.Prefab("Views/precise", PreciseView);
            for (int k = 1; k <= 2; k++)
            {
                string name = "PreciseGlass" + k;
                SceneTable.Prefab("Items/Challenges/" + name, () => { GameObject glass = ChallengeGlass(); glass.name = name; return glass; });
            }
            SceneTable.Prefab("Items/Label", () => Blank.Root<Label>().gameObject);
            SceneTable.Prefab("Items/LidStatic", Lid);
            SceneTable.Prefab("Items/Board", Board);
            SceneTable.Prefab("Items/HotBoardStatic", HotBoard);
            SceneTable.Prefab("Items/PinwheelPower1", Pinwheel);
        }

        // The chapter and level items are inactive templates in the screen; three stars on a level.
        private static void LevelsScene()
        {
            LevelsController levels = Blank.Root<LevelsController>();
            levels.categoryPrefab.gameObject.SetActive(false);
            levels.levelPrefab.starImages = Blank.Children<UnityEngine.UI.Image>(levels.levelPrefab, "Star", 3);
            levels.levelPrefab.gameObject.SetActive(false);
        }

        // The precise screen shows three lives.
        private static GameObject PreciseView()
        {
            PreciseFlowView view = Blank.Root<PreciseFlowView>();
            view.activeLives = Blank.Children<UnityEngine.UI.Image>(view, "Life", 3);
            return view.gameObject;
        }

        // The glass with a sprite to measure, and its floor on its own object so that what it lands on meets the glass.
        private static GameObject ChallengeGlass()
        {
            GameObject glass = Glass();
            glass.GetComponent<SpriteRenderer>().sprite = new Sprite();
            BoxCollider2D floor = glass.AddComponent<BoxCollider2D>();
            floor.offset = new Vector2(0f, -0.55f);
            floor.size = new Vector2(1.1f, 0.1f);
            return glass;
        }

        // The lid: a thin cap with two flaps reaching down over the glass's walls.
        private static GameObject Lid()
        {
            LidStatic lid = Blank.Root<LidStatic>();
            lid.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.1f, 0.1f);
            for (int side = -1; side <= 1; side += 2)
            {
                BoxCollider2D flap = Blank.Child<BoxCollider2D>(lid, "Flap");
                flap.transform.localPosition = new Vector3(0.5f * side, -0.15f);
                flap.size = new Vector2(0.1f, 0.3f);
            }
            return lid.gameObject;
        }

        // A loose board, held still until the simulation starts.
        private static GameObject Board()
        {
            GameObject go = new GameObject("Board", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(SleepStart));
            go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Water.Items.Board board = go.AddComponent<Water.Items.Board>();
            board.boxCollider = go.GetComponent<BoxCollider2D>();
            board.spriteRenderer = go.GetComponent<SpriteRenderer>();
            return go;
        }

        private static GameObject HotBoard()
        {
            GameObject go = new GameObject("HotBoardStatic", typeof(BoxCollider2D), typeof(SpriteRenderer));
            HotBoardStatic board = go.AddComponent<HotBoardStatic>();
            board.boxCollider = go.GetComponent<BoxCollider2D>();
            board.spriteRenderer = go.GetComponent<SpriteRenderer>();
            Blank.Fill(board, 0);
            return go;
        }

        // A wheel of four blades whose hub ring hangs on a fixed axle.
        private static GameObject Pinwheel()
        {
            PinwheelPower1 pinwheel = Blank.Root<PinwheelPower1>();
            Blank.Child<CircleCollider2D>(pinwheel, "Axle").radius = 0.083f;
            for (int i = 0; i < 8; i++)
            {
                BoxCollider2D ring = Blank.Child<BoxCollider2D>(pinwheel.rb, "Hub");
                ring.transform.localRotation = Quaternion.Euler(0f, 0f, i * 45f);
                ring.transform.localPosition = ring.transform.localRotation * new Vector3(0.1f, 0f);
                ring.size = new Vector2(0.03f, 0.1f);
            }
            for (int i = 0; i < 4; i++)
            {
                BoxCollider2D blade = Blank.Child<BoxCollider2D>(pinwheel.rb, "Blade");
                blade.transform.localRotation = Quaternion.Euler(0f, 0f, i * 90f);
                blade.transform.localPosition = blade.transform.localRotation * new Vector3(0.45f, 0f);
                blade.size = new Vector2(0.6f, 0.06f);
            }
            return pinwheel.gameObject;
        }
    }
}
