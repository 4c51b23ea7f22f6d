/*
 * Turns the player's strokes into physical lines. While drawing is enabled a press starts a Line
 * from the spawner, dragging adds points and box segments while the level's ink lasts, and the
 * release drops the line into the world, tells listeners and starts the simulation. It also shows
 * the level's hint paths, for a bought hint or a tutorial level.
 */
using System.Collections.Generic;
using Five;
using Albeza;
using UnityEngine;
using UnityEngine.Events;
using Water.Items;

namespace Water
{
    public class DrawController : SceneSingleton<DrawController>
    {
        public enum DrawMode
        {
            Enabled,
            Disabled,
            InvalidOnly
        }

        public string linePool = "line";
        public string segmentPool = "segment";
        public Hint hintPrefab;
        public float minStep = 0.1f;
        public float lineWidth = 0.15f;

        public UnityEvent onDrawEnded = new UnityEvent();

        public float InkUsed => inkUsed;
        public bool IsHintShown => isHintShown;
        public bool IsTutorial => isTutorial;

        private DrawMode drawMode = DrawMode.Enabled;
        private float inkUsed;
        private bool isHintShown;
        private bool isTutorial;

        private readonly List<Line> lines = new List<Line>();
        private readonly List<Hint> hints = new List<Hint>();

        private Line currentLine;
        private Vector2 lastPoint;
        private float strokeInk;

        public void SetDrawMode(DrawMode mode)
        {
            if (mode == drawMode)
            {
                return;
            }

            drawMode = mode;

            if (mode != DrawMode.Enabled)
            {
                CancelStroke();
            }
        }

        public void Hint()
        {
            ShowHints();
            isHintShown = true;
        }

        public void MarkHintShown()
        {
            isHintShown = true;
        }

        public void ShowTutorial()
        {
            isTutorial = true;
            ShowHints();
        }

        public void ClearHints()
        {
            for (int i = 0; i < hints.Count; i++)
            {
                if (hints[i] != null)
                {
                    Destroy(hints[i].gameObject);
                }
            }
            hints.Clear();
        }

        public void ClearLines()
        {
            CancelStroke();

            for (int i = 0; i < lines.Count; i++)
            {
                FreeLine(lines[i]);
            }
            lines.Clear();
        }

        public void UpdateDrawings(bool force)
        {
            // Settles a stroke still in progress so the ink count is final; the simulation is
            // already running when this is called.
            if (currentLine != null)
            {
                FinishStroke(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ClearHints();
            ClearLines();
        }

        private void Update()
        {
            if (currentLine != null)
            {
                if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
                {
                    AddPoint(GetPointerPosition());
                }

                if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
                {
                    FinishStroke(true);
                }
                return;
            }

            if (drawMode != DrawMode.Enabled || !Input.GetMouseButtonDown(0))
            {
                return;
            }

            if (!AlbezaController.Instance.IsInputEnabled)
            {
                return;
            }

            if (InkLimit() >= 0f && inkUsed >= InkLimit())
            {
                return;
            }

            StartStroke(GetPointerPosition());
        }

        private Vector2 GetPointerPosition()
        {
            return Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();
        }

        // Negative when the level has no Metadata, meaning the ink is unlimited.
        private float InkLimit()
        {
            if (LevelController.Instance == null || LevelController.Instance.Metadata == null)
            {
                return -1f;
            }
            return LevelController.Instance.Metadata.data.ink;
        }

        private void StartStroke(Vector2 point)
        {
            // Lines that fell off were unspawned by themselves; drop them before the pool hands
            // one out again.
            lines.RemoveAll(l => l == null || !l.gameObject.activeSelf);

            GameObject go = SceneSingleton<Spawner>.Instance.Spawn(linePool);
            if (go == null)
            {
                return;
            }

            Line line = go.GetComponent<Line>();
            line.Init();
            line.rb.bodyType = RigidbodyType2D.Kinematic;
            line.rb.simulated = true;

            Color inkColor = Cosmetics.GetUsedPencil().inkColor;
            line.lineRenderer.useWorldSpace = false;
            line.lineRenderer.startWidth = lineWidth;
            line.lineRenderer.endWidth = lineWidth;
            line.lineRenderer.startColor = inkColor;
            line.lineRenderer.endColor = inkColor;
            line.lineRenderer.positionCount = 1;
            line.lineRenderer.SetPosition(0, line.transform.InverseTransformPoint(point.ToVector3()));

            lines.Add(line);
            currentLine = line;
            lastPoint = point;
            strokeInk = 0f;
        }

        private void AddPoint(Vector2 point)
        {
            float length = Vector2.Distance(lastPoint, point);
            if (length < minStep)
            {
                return;
            }

            float limit = InkLimit();
            if (limit >= 0f)
            {
                float inkLeft = limit - inkUsed;
                if (inkLeft <= 0f)
                {
                    return;
                }
                if (length > inkLeft)
                {
                    // The last segment is cut short so the ink ends exactly at the limit.
                    point = lastPoint + (point - lastPoint).normalized * inkLeft;
                    length = inkLeft;
                }
            }

            Transform lineTransform = currentLine.transform;
            Vector3 from = lineTransform.InverseTransformPoint(lastPoint.ToVector3());
            Vector3 to = lineTransform.InverseTransformPoint(point.ToVector3());

            int index = currentLine.lineRenderer.positionCount;
            currentLine.lineRenderer.positionCount = index + 1;
            currentLine.lineRenderer.SetPosition(index, to);

            GameObject segment = SceneSingleton<Spawner>.Instance.Spawn(segmentPool);
            if (segment != null)
            {
                Vector3 delta = to - from;
                float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

                segment.transform.SetParent(lineTransform, false);
                segment.transform.localPosition = (from + to) * 0.5f;
                segment.transform.localRotation = Quaternion.Euler(0, 0, angle);

                BoxCollider2D box = segment.GetComponent<BoxCollider2D>();
                box.size = new Vector2(delta.magnitude, lineWidth);
                currentLine.colliders.Add(box);
            }

            if (limit >= 0f && length >= limit - inkUsed)
            {
                strokeInk += limit - inkUsed;
                inkUsed = limit;
            }
            else
            {
                strokeInk += length;
                inkUsed += length;
            }
            lastPoint = point;
        }

        private void FinishStroke(bool notify)
        {
            Line line = currentLine;
            currentLine = null;

            if (line.lineRenderer.positionCount < 2)
            {
                lines.Remove(line);
                FreeLine(line);
                return;
            }

            line.rb.bodyType = RigidbodyType2D.Dynamic;

            if (notify)
            {
                onDrawEnded.Invoke();
                LevelController.Instance.StartSimulation();
            }
        }

        // Drops a stroke in progress; its ink is given back since the line is gone.
        private void CancelStroke()
        {
            if (currentLine == null)
            {
                return;
            }

            lines.Remove(currentLine);
            FreeLine(currentLine);
            currentLine = null;

            inkUsed = Mathf.Max(0f, inkUsed - strokeInk);
            strokeInk = 0f;
        }

        private void FreeLine(Line line)
        {
            if (line == null || !line.gameObject.activeSelf)
            {
                return;
            }

            line.ClearColliders();
            if (SceneSingleton<Spawner>.Instance != null)
            {
                SceneSingleton<Spawner>.Instance.UnSpawn(line.gameObject);
            }
        }

        private void ShowHints()
        {
            ClearHints();

            if (LevelController.Instance == null || LevelController.Instance.Metadata == null)
            {
                return;
            }

            Metadata.Hint[] data = LevelController.Instance.Metadata.data.hints;
            if (data == null)
            {
                return;
            }

            for (int i = 0; i < data.Length; i++)
            {
                Hint hint = Instantiate(hintPrefab);
                hint.transform.position = data[i].position;
                hint.transform.rotation = Quaternion.Euler(0, 0, data[i].rotation);
                hint.SetData(data[i].points);
                hints.Add(hint);
            }
        }
    }
}
