// The scene table: what the project's scene and prefab files would hold. Each scene names its root components;
// a line sets what a job needs beyond blank placeholders (counts, values, layers, shapes, inspector wiring).
using System;
using System.Linq;
using Albeza;
using Five;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Water;
using Water.Flows.Views;
using Water.Items;

namespace Host
{
    public static partial class Table
    {
        public const int WaterLayer = 4;

        public static void Register()
        {
            SceneTable.Clear();
            SceneTable.Scene("Main", MainScene);
            SceneTable.Scene("Game", GameScene);
            Screen("Levels", typeof(LevelsController));
            Screen("Challenges", typeof(ChallengesController));
            Screen("Shop", typeof(ShopController));
            Screen("Cosmetic", typeof(CosmeticController));
            Screen("CosmeticPromo", typeof(CosmeticPromoController));
            Screen("NotEnoughCoins", typeof(NotEnoughCoinsController));
            Screen("Gacha", typeof(GachaController));
            Screen("GachaBall", typeof(GachaBallController));
            Screen("Settings", typeof(SettingsController));
            Screen("GDPR", typeof(GDPRController));
            Screen("Subscription", typeof(SubscriptionController));
            Screen("VIPPromo", typeof(VIPPromoController));
            Screen("CompleteStars", typeof(CompleteStarsController));
            Screen("PreviewAnswer", typeof(PreviewAnswerController));
            Screen("TutorialStars", typeof(TutorialController));
            Screen("TutorialChallenges", typeof(TutorialChallengesController));
            Screen("EventValentine2019Promo", typeof(EventValentine2019PromoController));
            Screen("EventValentine2019", typeof(EventChallengeController), typeof(EventValentine2019Controller));
            SceneTable.Prefab("Views/main", MainView);
            SceneTable.Prefab("Views/dont_drop", () => Blank.Root<DontDropFlowView>().gameObject);
            SceneTable.Prefab("Views/precise", () => Blank.Root<PreciseFlowView>().gameObject);
            SceneTable.Prefab("Views/turn_on", () => Blank.Root<TurnOnFlowView>().gameObject);
            SceneTable.Prefab("Views/flip", () => Blank.Root<FlipFlowView>().gameObject);
            SceneTable.Prefab("Views/winter2018", () => { WinterFlowView view = Blank.Root<WinterFlowView>(); view.eventId = "winter2018"; return view.gameObject; });
            SceneTable.Prefab("Views/valentine2019", () => { ValentineFlowView view = Blank.Root<ValentineFlowView>(); view.eventId = "valentine2019"; return view.gameObject; });
            SceneTable.Prefab("Items/Pipe", () => Blank.Root(typeof(Pipe), typeof(AudioSource)).gameObject);
            SceneTable.Prefab("Items/Glass", Glass);
            RegisterChallenges();
            RegisterEvents();
            RegisterShop();
            RegisterCosmetics();
            RegisterSettings();
        }

        // Each area of the game adds or overrides its scenes and prefabs in its own file.
        static partial void RegisterChallenges();
        static partial void RegisterEvents();
        static partial void RegisterShop();
        static partial void RegisterCosmetics();
        static partial void RegisterSettings();
        static partial void MainSceneEvents(MainController main);
        static partial void MainSceneCosmetics(MainController main);

        private static void Screen(string name, params Type[] roots)
        {
            SceneTable.Scene(name, () =>
            {
                foreach (Type root in roots)
                {
                    Blank.Root(root);
                }
            });
        }

        // The first scene: the persistent objects in the order they wake, then the menu.
        private static void MainScene()
        {
            Blank.Root<AudioManager>();
            Blank.Root<Tracker>();
            AlbezaController albeza = Blank.Root<AlbezaController>();
            Blank.Child<Touchable>(albeza, "Input Blocker");
            AppController app = Blank.Root<AppController>();
            albeza.onSecurePrefsInitialized.AddPersistentListener(new UnityAction(app.OnSecurePrefsInitialized));
            albeza.onInAppPurchaseInitialized.AddPersistentListener(new UnityAction<bool>(app.OnInAppPurchaseInitialized));
            albeza.onButtonExClicked.AddPersistentListener(new UnityAction<Transform>(app.OnButtonExClicked));
            Blank.Root<PanelFade>();
            CameraEx camera = Blank.Root(typeof(CameraEx), typeof(Camera)) as CameraEx;
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Blank.Root<CurrencyEffectController>();
            Blank.Root<EventSystem>();

            MainController main = Blank.Root<MainController>();
            albeza.onShouldShowGDPRConsent.AddPersistentListener(new UnityAction(main.ShowGDPR));
            UnityEngine.Object.DestroyImmediate(main.pipe.gameObject);
            main.pipe = UnityEngine.Object.Instantiate(Resources.Load<Pipe>("Items/Pipe"), main.mainObjects);
            main.pipe.transform.position = new Vector3(0f, 3f);
            main.pipe.data = new Pipe.Data { direction = Pipe.Direction.Bottom, velocity = 1f, spawnRadius = 0.05f, waterInterval = 0.05f, waterCount = 40 };
            UnityEngine.Object.DestroyImmediate(main.glass.gameObject);
            main.glass = UnityEngine.Object.Instantiate(Resources.Load<Glass>("Items/Glass"), main.mainObjects);
            main.glass.rb.bodyType = RigidbodyType2D.Kinematic;
            main.titleImage.transform.position = new Vector3(540f, 1100f);
            main.buttonPlay.position = new Vector3(540f, 600f);
            main.glassAnchor.position = new Vector3(540f, 850f);

            MainSceneEvents(main);
            MainSceneCosmetics(main);

            WaterCamera water = Blank.Root<WaterCamera>();
            water.waterRenderer.gameObject.AddComponent<MeshRenderer>();
            Spawner spawner = Blank.Root<Spawner>();
            spawner.pools.Add(new Spawner.Pool { key = "drop", prefab = Drop() });
            spawner.pools.Add(new Spawner.Pool { key = "line", prefab = Line() });
            spawner.pools.Add(new Spawner.Pool { key = "steam", prefab = Blank.Prefab(() => new GameObject("steam", typeof(ParticleTimer))) });
            spawner.pools.Add(new Spawner.Pool { key = "segment", prefab = Blank.Prefab(() => new GameObject("segment", typeof(BoxCollider2D))) });
        }

        private static void GameScene()
        {
            Blank.Root<GameController>();
            Blank.Root<LevelController>();
            DrawController draw = Blank.Root<DrawController>();
            UnityEngine.Object.DestroyImmediate(draw.hintPrefab.gameObject);
            draw.hintPrefab = Blank.Prefab(() =>
            {
                GameObject go = new GameObject("Hint", typeof(LineRenderer), typeof(BoxCollider2D));
                Hint hint = go.AddComponent<Hint>();
                hint.lineRenderer = go.GetComponent<LineRenderer>();
                hint.boxCollider = go.GetComponent<BoxCollider2D>();
                hint.boxCollider.isTrigger = true;
                return go;
            }).GetComponent<Hint>();
            Blank.Root<LineCamera>();
        }

        // The main game's screen: three stars with their effects, and confetti for each star and the finish.
        private static GameObject MainView()
        {
            MainFlowView view = Blank.Root<MainFlowView>();
            view.stars = Blank.Children<CanvasGroup>(view, "Star", 3);
            view.starEffects = Blank.Children<Transform>(view, "Star Effect", 3).Select(t => t.gameObject).ToArray();
            view.confetti = Blank.Children<Transform>(view, "Confetti", 4).Select(t => t.gameObject).ToArray();
            view.inkStars = Blank.Children<UnityEngine.UI.Image>(view, "Ink Star", 3);
            view.tutorialGacha.gameObject.AddComponent<UnityEngine.UI.Image>();
            return view.gameObject;
        }

        // A drop of water: a small dynamic circle on layer Water, tagged Drop, returned to the pool when it falls away.
        private static GameObject Drop()
        {
            return Blank.Prefab(() =>
            {
                GameObject drop = new GameObject("drop", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(WaterDrop), typeof(Rigidbody2DStopper));
                drop.tag = "Drop";
                drop.layer = WaterLayer;
                drop.GetComponent<CircleCollider2D>().radius = 0.08f;
                drop.GetComponent<Rigidbody2D>().mass = 0.05f;
                drop.GetComponent<Rigidbody2DStopper>().unSpawnOnDisabled = true;
                return drop;
            });
        }

        private static GameObject Line()
        {
            return Blank.Prefab(() =>
            {
                GameObject go = new GameObject("line", typeof(Rigidbody2D), typeof(LineRenderer));
                Water.Line line = go.AddComponent<Water.Line>();
                line.rb = go.GetComponent<Rigidbody2D>();
                line.lineRenderer = go.GetComponent<LineRenderer>();
                return go;
            });
        }

        // A glass: a body with two walls and a floor, three water triggers from the bottom up, a face and a particle.
        private static GameObject Glass()
        {
            GameObject go = new GameObject("Glass", typeof(Rigidbody2D), typeof(SpriteRenderer), typeof(Rigidbody2DStopper));
            Glass glass = go.AddComponent<Glass>();
            glass.rb = glass.GetComponent<Rigidbody2D>();
            glass.glass = glass.GetComponent<SpriteRenderer>();
            glass.waterLayerMask = LayerMask.GetMask("Water");
            Wall(glass, new Vector2(-0.5f, 0f), new Vector2(0.1f, 1.2f));
            Wall(glass, new Vector2(0.5f, 0f), new Vector2(0.1f, 1.2f));
            Wall(glass, new Vector2(0f, -0.55f), new Vector2(1.1f, 0.1f));
            glass.triggers = Blank.Children<CircleCollider2D>(glass, "Trigger", 3);
            for (int i = 0; i < glass.triggers.Length; i++)
            {
                glass.triggers[i].isTrigger = true;
                glass.triggers[i].radius = 0.15f;
                glass.triggers[i].transform.localPosition = new Vector3(0f, -0.35f + 0.3f * i);
            }
            Blank.Fill(glass, 0);
            return glass.gameObject;
        }

        private static void Wall(Component parent, Vector2 position, Vector2 size)
        {
            BoxCollider2D wall = Blank.Child<BoxCollider2D>(parent, "Wall");
            wall.transform.localPosition = position;
            wall.size = size;
        }
    }
}
