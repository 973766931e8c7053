// Stand-in for DOTween (DG.Tweening), written from the project's calls. No time passes for a tween:
// it finishes on the next frame of the EngineLoop, where its end value is set and its callbacks run.
// A tween that loops for ever sets its end value once and stays active, without OnComplete, until killed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        Flash,
        InFlash,
        OutFlash,
        InOutFlash
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public abstract class Tween
    {
        internal object target;
        internal bool active = true;
        internal bool playing = true;
        internal bool completed;
        internal bool endApplied;
        internal bool autoKill = true;
        internal int loops = 1;
        internal LoopType loopType;
        internal float delay;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal Sequence sequenceParent;
        internal readonly int createdFrame = Time.frameCount;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;
        internal TweenCallback onUpdate;

        internal Tween()
        {
            DOTween.Add(this);
        }

        // Sets what the tween ends with; false when a yoyo with an even number of loops ends where it began.
        internal abstract void ApplyEnd(bool withCallbacks);

        internal bool EndsAtStart => loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0;

        internal void Finish(bool withCallbacks)
        {
            if (!active || completed)
            {
                return;
            }
            if (loops < 0)
            {
                if (!endApplied)
                {
                    endApplied = true;
                    ApplyEnd(withCallbacks);
                    onUpdate?.Invoke();
                }
                return;
            }
            completed = true;
            ApplyEnd(withCallbacks);
            onUpdate?.Invoke();
            onComplete?.Invoke();
            if (autoKill)
            {
                Kill();
            }
        }

        internal void Kill()
        {
            if (!active)
            {
                return;
            }
            active = false;
            playing = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOSetter<T> setter;
        readonly T endValue;

        // The start value is not needed: no value between start and end is ever set.
        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
        {
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        internal override void ApplyEnd(bool withCallbacks)
        {
            if (!EndsAtStart)
            {
                setter(endValue);
            }
        }
    }

    // A tween whose end is given by an action (punches return to where they began, rotations add).
    internal sealed class ActionTweener : Tweener
    {
        readonly Action end;

        internal ActionTweener(Action end, float duration)
        {
            this.end = end;
            this.duration = duration;
        }

        internal override void ApplyEnd(bool withCallbacks)
        {
            if (!EndsAtStart)
            {
                end?.Invoke();
            }
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();

        internal Sequence()
        {
        }

        internal float Length
        {
            get
            {
                float length = 0f;
                foreach ((float at, Tween tween, TweenCallback _) in items)
                {
                    // A nested tween counts for its delay plus one duration, with its loops
                    // ignored; DOTween gives a looping tween its duration times its loops, so
                    // positions of later Append calls differ from DOTween's.
                    length = Math.Max(length, at + (tween == null ? 0f : tween.delay + tween.duration));
                }
                return length;
            }
        }

        internal void Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                tween.sequenceParent = this;
                DOTween.Remove(tween);
            }
            items.Add((at, tween, callback));
            duration = Length;
        }

        internal float LastStart => items.Count == 0 ? 0f : items[items.Count - 1].at;

        internal override void ApplyEnd(bool withCallbacks)
        {
            var ordered = new List<(float at, Tween tween, TweenCallback callback)>(items);
            ordered.Sort((a, b) => a.at.CompareTo(b.at));
            foreach ((float _, Tween tween, TweenCallback callback) in ordered)
            {
                if (tween != null)
                {
                    tween.Finish(withCallbacks);
                }
                else if (withCallbacks)
                {
                    callback?.Invoke();
                }
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween t) => tweens.Add(t);

        internal static void Remove(Tween t) => tweens.Remove(t);

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new ValueTweener<float>(getter, setter, endValue, duration);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            new ValueTweener<Color>(getter, setter, endValue, duration);

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            new ValueTweener<Vector2>(getter, setter, endValue, duration);

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(getter, setter, endValue, duration);

        // A "virtual" tween: calls setter with the values from startValue to endValue (here: endValue).
        public static Tweener To(TweenCallback<float> setter, float startValue, float endValue, float duration) =>
            new ValueTweener<float>(() => startValue, v => setter(v), endValue, duration);

        public static Sequence Sequence() => new Sequence();

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in Matching(targetOrId))
            {
                if (complete)
                {
                    t.Finish(true);
                }
                t.Kill();
                n++;
            }
            return n;
        }

        public static int KillAll(bool complete = false) => Kill(null, complete);

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int n = 0;
            foreach (Tween t in Matching(targetOrId))
            {
                t.Finish(withCallbacks);
                n++;
            }
            return n;
        }

        static List<Tween> Matching(object targetOrId) =>
            tweens.FindAll(t => t.active && (targetOrId == null || Equals(t.target, targetOrId)));

        // Called by the EngineLoop each frame: finishes the playing tweens made in an earlier frame.
        internal static void Step()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && t.playing && t.sequenceParent == null && t.createdFrame < Time.frameCount &&
                    !(t.target is UnityEngine.Object o && o == null))
                {
                    t.Finish(true);
                }
                else if (t.active && t.target is UnityEngine.Object dead && dead == null)
                {
                    t.Kill();
                }
            }
        }

        internal static void ResetAll() => tweens.Clear();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        /// <summary>
        /// isIndependentUpdate is ignored here, unlike DOTween, where true makes the tween run on
        /// time without time scale.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t;

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.Length, t, null);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(s.LastStart, t, null);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t, null);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.Add(s.Length, null, callback);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            // The interval only lengthens duration and is not stored as an item, so a later Append
            // starts at the end of the last tween, not after the interval as in DOTween, and the
            // next Add resets duration to Length and drops it.
            s.duration = s.Length + interval;
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete)
            {
                t.Finish(true);
            }
            t.Kill();
        }

        public static void Complete(this Tween t) => t?.Finish(true);

        public static void Complete(this Tween t, bool withCallbacks) => t?.Finish(withCallbacks);

        public static void Play(this Tween t)
        {
            if (t != null)
            {
                t.playing = true;
            }
        }

        public static void Pause(this Tween t)
        {
            if (t != null)
            {
                t.playing = false;
            }
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.completed;

        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWaitInstruction(t);
    }

    // WaitForCompletion gives a YieldInstruction, as DOTween does; the coroutine runner waits on its condition.
    internal sealed class TweenWaitInstruction : WaitCondition
    {
        internal TweenWaitInstruction(Tween t) : base(() => !t.active || t.completed)
        {
        }
    }

    public static class ShortcutExtensions
    {
        static T Targeted<T>(T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Targeted(DOTween.To(() => target.alpha, v => target.alpha = v, endValue, duration), target);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Targeted(DOTween.To(() => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            }, endValue, duration), target);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Targeted(DOTween.To(() => target.color, v => target.color = v, endValue, duration), target);

        public static Tweener DOColor(this Light target, Color endValue, float duration) =>
            Targeted(DOTween.To(() => target.color, v => target.color = v, endValue, duration), target);

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            Targeted(DOTween.To(() => target.color, v => target.color = v, endValue, duration), target);

        /// <summary>
        /// snapping is ignored here and in the other shortcuts that take it; in DOTween true rounds
        /// the values, the end value included, to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Targeted(DOTween.To(() => target.position, v => target.position = v, endValue, duration), target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Targeted(DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration), target);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Targeted(DOTween.To(() => target.localPosition.y, v =>
            {
                Vector3 p = target.localPosition;
                p.y = v;
                target.localPosition = p;
            }, endValue, duration), target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Targeted(DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration), target);

        /// <summary>
        /// WorldAxisAdd is handled as LocalAxisAdd here, multiplying the end rotation onto
        /// localRotation, where DOTween adds it about world axes.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Targeted(new ActionTweener(() =>
            {
                target.localRotation = mode == RotateMode.LocalAxisAdd || mode == RotateMode.WorldAxisAdd
                    ? target.localRotation * Quaternion.Euler(endValue)
                    : Quaternion.Euler(endValue);
            }, duration), target);

        // A punch ends where it began.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Targeted(new ActionTweener(null, duration), target);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Targeted(DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration), target);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Targeted(DOTween.To(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration), target);

        public static int DOKill(this Component target, bool complete = false) => target == null ? 0 : DOTween.Kill(target, complete);

        public static int DOComplete(this Component target, bool withCallbacks = false) => target == null ? 0 : DOTween.Complete(target, withCallbacks);
    }
}
