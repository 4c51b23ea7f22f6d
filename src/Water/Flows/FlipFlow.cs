/*
 * Runs the "flip" challenge. While the glass rests, an upward swipe launches it with an impulse
 * and a spin, and the angle it turns through is summed until it lands. A landing within SnapAngle
 * of upright scores from that sum, snaps the glass upright and pays coins; a tilted landing knocks
 * the lid loose. Resting tilted past 75 degrees, or the glass being disabled, ends the run and
 * offers a revive when the score is positive. The revived flow takes its score from the static
 * reviveScore in OnReady.
 */
using System.Collections;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows.Views;
using Water.Items;

namespace Water.Flows
{
    public class FlipFlow : BaseFlow
    {
        /// <summary>
        /// Carries the score into the next flow when the player revives. OnReady consumes it and
        /// resets it to zero.
        /// </summary>
        public static SecureInt reviveScore;
        private bool isLosing;

        private const float SnapAngle = 50f;

        private Vector3 startPosition;
        /// <summary>
        /// False until the first upright collision, which only arms scoring, so that collision
        /// earns nothing.
        /// </summary>
        private bool isNotFirstSnap;
        private float lastJump;
        private float lastRotation;
        private float rotation;
        private float rotationCheck;
        private Glass glass;
        private LidStatic lid;
        private Vector3 startMousePosition;
        
        private float maxTranslationSpeed;
        private SecureInt score;

        public override void OnItemSpawned(Item item)
        {
            var glass = item as Glass;
            if (glass != null)
            {
                this.glass = glass;
                // Each AddComponent call adds a separate FlipGlass. The first forwards onCollided
                // and the second onStick, both to Glass_onCollided.
                this.glass.gameObject.AddComponent<FlipGlass>().onCollided.AddListener(Glass_onCollided);
                this.glass.gameObject.AddComponent<FlipGlass>().onStick.AddListener(Glass_onCollided);
                this.glass.GetComponent<Rigidbody2DStopper>().onDisabled.AddListener(Glass_onDisabled);
                glass.FillWithWater();
                startPosition = glass.transform.position;

                lid = Object.Instantiate(Resources.Load<LidStatic>("Items/LidStatic"));
                lid.transform.SetParent(glass.transform);
                // The lid rides as a child of the glass until a tilted landing detaches it.
                lid.transform.localPosition = new Vector3(0f, 0.88f);
            }
        }

        public override void OnInitialized()
        {
            GameController.Instance.DisableTimer();
            DrawController.Instance.SetDrawMode(DrawController.DrawMode.InvalidOnly);

            // The global limit is saved here and restored in OnDestroyed, so OnInitialized must
            // run before OnDestroyed.
            maxTranslationSpeed = Physics2D.maxTranslationSpeed;
            Physics2D.maxTranslationSpeed = 5f;

            AppController.Instance.LogPlayChallengeEvent();
        }

        public override void OnReady()
        {
            LevelController.Instance.StartSimulation();
            score = reviveScore;
            reviveScore = new SecureInt(0);
            (GameController.Instance.View as FlipFlowView).SetScore(score);
        }

        public override void OnDestroyed()
        {
            Physics2D.maxTranslationSpeed = maxTranslationSpeed;
            AppController.Instance.ClearSpawnedObjects();
        }

        public override State OnUpdate()
        {
            if (GameController.Instance.IsRetrying || isLosing)
            {
                return State.Progress;
            }
            
            // Input and the tilt check apply only when both linear and angular speed are at most
            // 0.1, so the glass cannot be relaunched mid-flight.
            bool isIdle = glass.rb.velocity.magnitude <= 0.1f && Mathf.Abs(glass.rb.angularVelocity) <= 0.1f;
            
            if (isIdle)
            {
                DrawController.Instance.SetDrawMode(DrawController.DrawMode.InvalidOnly);

                if (Input.GetMouseButtonDown(0))
                {
                    startMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();
                    (GameController.Instance.View as FlipFlowView).HideTutorial();
                }
                if (Input.GetMouseButtonUp(0))
                {
                    Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2().ToVector3();
                    Vector3 delta = mousePosition - startMousePosition;

                    // Only upward swipes launch, with a force equal to the swipe vector times 2.5.
                    // In Unity 2D a negative torque turns clockwise, so a rightward swipe spins
                    // the glass clockwise.
                    if (delta.y > 0f)
                    {
                        DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);

                        glass.rb.AddForce((delta) * 2.5f, ForceMode2D.Impulse);
                        if (mousePosition.x > startMousePosition.x)
                        {
                            glass.rb.AddTorque(-4f, ForceMode2D.Impulse);
                        }
                        else
                        {
                            glass.rb.AddTorque(4f, ForceMode2D.Impulse);
                        }

                        glass.ForceExcited();
                        
                        rotation = 0f;
                        rotationCheck = 0f;

                        lastJump = Time.time;
                    }
                }

                // DeltaAngle maps the z angle into -180..180, so 80 and 280 degrees both count as
                // tilted past 75.
                if (Mathf.Abs(Mathf.DeltaAngle(0f, glass.transform.eulerAngles.z)) > 75f)
                {
                    Lose();
                }
            }

            if (glass.IsExcited)
            {
                // Each frame adds the absolute change since the last sample, which DeltaAngle caps
                // at 180 degrees. rotationCheck spawns particles for each full turn and keeps the
                // remainder.
                float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(lastRotation, glass.rb.rotation));
                rotation += deltaAngle;
                rotationCheck += deltaAngle;
                if (rotationCheck >= 360f)
                {
                    glass.SpawnParticles();
                    rotationCheck -= 360f;
                }

                lastRotation = glass.rb.rotation;
            }

            return State.Progress;
        }

        public void Glass_onDisabled()
        {
            Lose();
        }

        public void Glass_onCollided()
        {
            // does not do anything if too early
            if (Time.time - lastJump < 0.5f)
            {
                return;
            }

            // Upright means within 50 degrees either way; an excited glass landing upright scores
            // only after the first snap.
            if (Mathf.Abs(Mathf.DeltaAngle(0f, glass.transform.eulerAngles.z)) < SnapAngle)
            {
                if (isNotFirstSnap)
                {
                    if (glass.IsExcited)
                    {
                        GameController.Instance.StartCoroutine(SnapCoroutine());
                        // Example: 400 degrees gives 1 + floor(300 / 360) = 1 point and 2 coins,
                        // 800 degrees gives 1 + floor(700 / 360) = 2 points and 4 coins, and under
                        // 100 degrees gives 0.
                        int delta = 1 + Mathf.FloorToInt((rotation - 100f) / 360f);
                        score += delta;

                        (GameController.Instance.View as FlipFlowView).SetScore(score);
                        
                        var coin = 2 * delta;
                        AppController.Instance.AddCoins(coin, "challenge_flipy_glass");
                        
                        // Coins are always credited; the flying-coin effect plays only when a
                        // coins panel exists.
                        if (PanelCoins.Instance != null)
                        {
                            CurrencyEffectController.Instance.SpawnCoins(coin,
                                Camera.main.WorldToScreenPoint(glass.transform.position), PanelCoins.Instance);
                        }
                    }

                    rotation = 0f;
                    rotationCheck = 0f;
                }

                isNotFirstSnap = true;
            }
            else
            {
                // A tilted landing gives the lid its own light body and reparents it to the level
                // so it falls away, then resets the glass state.
                Rigidbody2D rb = lid.gameObject.GetComponent<Rigidbody2D>();
                if (rb == null)
                {
                    rb = lid.gameObject.AddComponent<Rigidbody2D>();
                }
                rb.mass = 0.1f;

                lid.transform.SetParent(LevelController.Instance.transform);
                glass.ResetState();
            }
        }

        /// <summary>
        /// Runs on GameController because the flow is not a MonoBehaviour. For 0.1 s of fixed steps
        /// it zeroes motion, turns the glass upright and pins its height to the start height,
        /// keeping x.
        /// </summary>
        public IEnumerator SnapCoroutine()
        {
            glass.ForceSmile();
            
            var startTime = Time.time;
            while (Time.time - startTime < 0.1f)
            {
                glass.rb.velocity = Vector3.zero;
                glass.rb.angularVelocity = 0f;
                glass.rb.MoveRotation(0f);
                glass.rb.MovePosition(new Vector2(glass.rb.position.x, startPosition.y));

                yield return Wait.ForFixedUpdate;
            }
        }

        public void Lose()
        {
            if (GameController.Instance.IsRetrying || GameController.Instance.IsCompleted)
            {
                return;
            }
            
            // isLosing makes Lose run once per flow, and OnUpdate ignores input while it is set.
            if (isLosing)
            {
                return;
            }
            
            isLosing = true;

            PanelFade.Show(() =>
            {
                PanelFade.Hide();
                
                AppController.Instance.ClearSpawnedObjects();

                // A positive score hides the level and offers a revive. Otherwise the Game scene
                // is unloaded and loaded again as flip level 1.
                if (score.Value > 0)
                {
                    LevelController.Instance.gameObject.SetActive(false);
                    
                    var view = GameController.Instance.View as FlipFlowView;
                    view.ShowRevive();
                }
                else
                {
                    SceneManager.UnloadSceneAsync("Game");
                    GameController.SetGameInfo("flip", 1);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                }
            });
        }
    }
}
