// Stand-in for the DOTween tweening library (DG.Tweening): tweens and sequences driven by Engine.OnUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public delegate void TweenCallback();

    public enum Ease
    {
        Linear, InQuad, OutQuad, InOutQuint, InBack, OutBack, OutBounce
    }

    public enum LoopType
    {
        Restart, Yoyo
    }

    public enum RotateMode
    {
        Fast, LocalAxisAdd
    }

    public enum LogBehaviour
    {
        ErrorsOnly
    }

    public interface IDOTweenInit
    {
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool relative;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal bool active = true;
        internal bool started;
        internal bool nested;
        internal bool completed;
        internal float position;
        internal float at;

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        internal bool TargetDestroyed
        {
            get { return target is UnityEngine.Object o && o == null; }
        }

        internal abstract void Startup();

        internal abstract void Render(float local);

        internal virtual bool Has(object t)
        {
            return target != null && ReferenceEquals(target, t);
        }

        internal void Goto(float pos)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            if (duration <= 0f)
            {
                position = pos;
                Render(0f);
                return;
            }
            int from = LoopIndex(position);
            int to = LoopIndex(pos);
            for (int k = from; k < to; k++)
            {
                Render(Mirror(k, duration));
                if (loopType == LoopType.Restart)
                {
                    Render(0f);
                }
            }
            position = pos;
            Render(Mirror(to, Math.Clamp(pos - to * duration, 0f, duration)));
        }

        private int LoopIndex(float pos)
        {
            int k = (int)(pos / duration);
            return loops > 0 ? Math.Min(k, loops - 1) : k;
        }

        private float Mirror(int k, float local)
        {
            return loopType == LoopType.Yoyo && k % 2 == 1 ? duration - local : local;
        }

        internal void Update(float dt)
        {
            if (TargetDestroyed)
            {
                active = false;
                return;
            }
            float full = FullDuration;
            float pos = Math.Min(position + dt, full);
            Goto(pos);
            onUpdate?.Invoke();
            if (pos >= full)
            {
                Finish();
            }
        }

        internal void Complete()
        {
            if (!active || loops < 0)
            {
                return;
            }
            Goto(FullDuration);
            Finish();
        }

        private void Finish()
        {
            completed = true;
            active = false;
            onComplete?.Invoke();
        }

        internal static float Evaluate(Ease e, float t, float s)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            switch (e)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuint:
                    return t < 0.5f ? 16f * t * t * t * t * t : 1f + 16f * MathF.Pow(t - 1f, 5f);
                case Ease.InBack:
                    return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutBounce:
                    if (t < 1f / 2.75f)
                    {
                        return 7.5625f * t * t;
                    }
                    if (t < 2f / 2.75f)
                    {
                        t -= 1.5f / 2.75f;
                        return 7.5625f * t * t + 0.75f;
                    }
                    if (t < 2.5f / 2.75f)
                    {
                        t -= 2.25f / 2.75f;
                        return 7.5625f * t * t + 0.9375f;
                    }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default:
                    return t * (2f - t);
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly Func<bool, Action<float>> setup;
        private Action<float> apply;

        internal Tweener(object target, float duration, Func<bool, Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            apply = setup(relative);
        }

        internal override void Render(float local)
        {
            if (!TargetDestroyed)
            {
                apply(duration <= 0f ? 1f : Evaluate(ease, local / duration, overshoot));
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> items = new List<Tween>();
        private float lastStart;
        private float head;

        internal Sequence()
        {
            TweenManager.Add(this);
        }

        internal void Add(float time, Tween t)
        {
            t.nested = true;
            t.at = time;
            items.Add(t);
            lastStart = time;
            duration = Math.Max(duration, time + t.FullDuration);
        }

        internal void AddInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
        }

        internal float LastStart
        {
            get { return lastStart; }
        }

        internal override void Startup()
        {
        }

        internal override void Render(float local)
        {
            float lo = Math.Min(local, head);
            float hi = Math.Max(local, head);
            bool forward = local >= head;
            head = local;
            for (int n = 0; n < items.Count; n++)
            {
                Tween t = items[forward ? n : items.Count - 1 - n];
                float full = t.FullDuration;
                if (t.at > hi || t.at + full < lo || t.TargetDestroyed)
                {
                    continue;
                }
                float pos = Math.Clamp(local - t.at, 0f, full);
                t.Goto(pos);
                t.onUpdate?.Invoke();
                if (pos >= full && !t.completed)
                {
                    t.completed = true;
                    t.onComplete?.Invoke();
                }
            }
        }

        internal override bool Has(object t)
        {
            return items.Exists(i => i.Has(t));
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            tweens.Add(t);
            Engine.OnUpdate -= Update;
            Engine.OnUpdate += Update;
            Engine.OnReset -= tweens.Clear;
            Engine.OnReset += tweens.Clear;
        }

        private static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && !t.nested)
                {
                    try
                    {
                        t.Update(dt);
                    }
                    catch (Exception e)
                    {
                        t.active = false;
                        Debug.LogException(e);
                    }
                }
            }
            tweens.RemoveAll(t => !t.active || t.nested);
        }

        internal static List<Tween> Live(object target)
        {
            return tweens.FindAll(t => t.active && !t.nested && !t.TargetDestroyed && t.Has(target));
        }
    }

    public static class DOTween
    {
        private sealed class Initializer : IDOTweenInit
        {
        }

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            return new Initializer();
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            return TweenManager.Live(targetOrId).Count > 0;
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return ShortcutExtensions.Vec3(null, duration, () => getter(), v => setter(v), endValue);
        }
    }

    public static class ShortcutExtensions
    {
        internal static Tweener Vec3(object target, float d, Func<Vector3> get, Action<Vector3> set, Vector3 end)
        {
            return new Tweener(target, d, rel =>
            {
                Vector3 a = get();
                Vector3 b = rel ? a + end : end;
                return p => set(p == 1f ? b : a + (b - a) * p);
            });
        }

        private static Tweener Vec2(object target, float d, Func<Vector2> get, Action<Vector2> set, Vector2 end)
        {
            return new Tweener(target, d, rel =>
            {
                Vector2 a = get();
                Vector2 b = rel ? a + end : end;
                return p => set(p == 1f ? b : a + (b - a) * p);
            });
        }

        private static Tweener Float(object target, float d, Func<float> get, Action<float> set, float end)
        {
            return new Tweener(target, d, rel =>
            {
                float a = get();
                float b = rel ? a + end : end;
                return p => set(p == 1f ? b : a + (b - a) * p);
            });
        }

        private static float Punch(float p, int vibrato, float elasticity)
        {
            if (p <= 0f || p >= 1f)
            {
                return 0f;
            }
            int n = Math.Max(vibrato, 1);
            int k = Math.Min((int)(p * n), n - 1);
            float amp = 1f - (float)k / n;
            if (k % 2 == 1)
            {
                amp *= elasticity;
            }
            return MathF.Sin(p * n * MathF.PI) * amp;
        }

        private static float WrapAngle(float a)
        {
            a %= 360f;
            return a > 180f ? a - 360f : a < -180f ? a + 360f : a;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vec2(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, duration, () => target.anchoredPosition.y, v =>
            {
                Vector2 p = target.anchoredPosition;
                p.y = v;
                target.anchoredPosition = p;
            }, endValue);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return new Tweener(target, duration, rel =>
            {
                Color a = target.color;
                Color b = endValue;
                return p => target.color = p == 1f ? b : new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
            });
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            List<Tween> live = TweenManager.Live(target);
            int count = 0;
            foreach (Tween t in live)
            {
                if (t.active && t.loops >= 0)
                {
                    t.Complete();
                    count++;
                }
            }
            return count;
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, duration, () => target.alpha, v => target.alpha = v, endValue);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            List<Tween> live = TweenManager.Live(target);
            foreach (Tween t in live)
            {
                if (complete)
                {
                    t.Complete();
                }
                t.active = false;
            }
            return live.Count;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vec3(target, duration, () => target.position, v => target.position = v, endValue);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, duration, () => target.position.x, v =>
            {
                Vector3 p = target.position;
                p.x = v;
                target.position = p;
            }, endValue);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, duration, () => target.position.y, v =>
            {
                Vector3 p = target.position;
                p.y = v;
                target.position = p;
            }, endValue);
        }

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return new Tweener(target, duration, rel =>
            {
                Vector2 a = target.anchoredPosition;
                return p =>
                {
                    float f = Punch(p, vibrato, elasticity);
                    target.anchoredPosition = f == 0f ? a : a + punch * f;
                };
            });
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return new Tweener(target, duration, rel =>
            {
                Quaternion a = target.localRotation;
                return p =>
                {
                    float f = Punch(p, vibrato, elasticity);
                    target.localRotation = f == 0f ? a : a * Quaternion.Euler(punch * f);
                };
            });
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return new Tweener(target, duration, rel =>
            {
                Vector3 a = target.localScale;
                return p =>
                {
                    float f = Punch(p, vibrato, elasticity);
                    target.localScale = f == 0f ? a : a + punch * f;
                };
            });
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, duration, rel =>
            {
                Quaternion q = target.rotation;
                if (mode == RotateMode.LocalAxisAdd)
                {
                    return p => target.rotation = q * Quaternion.Euler(endValue * p);
                }
                Vector3 a = target.eulerAngles;
                Vector3 d = new Vector3(WrapAngle(endValue.x - a.x), WrapAngle(endValue.y - a.y), WrapAngle(endValue.z - a.z));
                return p => target.rotation = Quaternion.Euler(a + d * p);
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Vec3(target, duration, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue));
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, duration, () => target.localScale.y, v =>
            {
                Vector3 s = target.localScale;
                s.y = v;
                target.localScale = s;
            }, endValue);
        }
    }

    public static class TweenExtensions
    {
        public static void Complete(this Tween t)
        {
            t.Complete();
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            return includeLoops ? t.FullDuration : t.duration;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.duration, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(s.LastStart, t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.overshoot = 1.70158f;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }
    }
}
