/*
 * Builds IQualeniaAnim steps. The composites drive each child by calling Start once, Tick each
 * frame until IsEnded, then End. ActionAnim ends inside Start, TimedAnim ends when the time since
 * its Start reaches its duration, and DeferredAnim builds its inner step at Start and forwards
 * every call to it. SequentialAnim runs its children one after another and ParallelAnim runs them
 * together, each ending its children itself; null children are dropped when either is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace qualenia.cardsystem
{
    /// <summary>
    /// Builds queued animation steps: actions, timed steps, and sequential, parallel or deferred
    /// combinations of them.
    /// </summary>
    public static class Animations
    {
        public static IQualeniaAnim Empty
        {
            // Each read returns a new ActionAnim that does nothing and ends as soon as it starts.
            get { return new ActionAnim(() => { }); }
        }

        public static IQualeniaAnim Action(Action action)
        {
            return new ActionAnim(action);
        }

        /// <summary>
        /// Calls step with the progress 0..1 each frame for the given time, ending with 1.
        /// </summary>
        public static IQualeniaAnim Animate(float time, Action<float> step)
        {
            return new TimedAnim(time, step);
        }

        /// <summary>
        /// Builds the animation only when its turn comes, so it reads the state of that moment.
        /// </summary>
        public static IQualeniaAnim Defer(Func<IQualeniaAnim> create)
        {
            return new DeferredAnim(create);
        }

        public static IQualeniaAnim Sequential(params IQualeniaAnim[] anims)
        {
            return new SequentialAnim(anims);
        }

        public static IQualeniaAnim Parallel(params IQualeniaAnim[] anims)
        {
            return new ParallelAnim(anims);
        }

        private class ActionAnim : IQualeniaAnim
        {
            private readonly Action _action;
            private bool _ended;
            public ActionAnim(Action action) { _action = action; }
            /// <summary>
            /// The step ends in Start itself, so a SequentialAnim runs the action and moves on
            /// within the same call.
            /// </summary>
            public void Start() { _ended = true; _action(); }
            public void Tick() { }
            public bool IsEnded { get { return _ended; } }
            public void End() { }
            public void CreateDebug(GameObject o) { o.name = "Action"; }
        }

        private class TimedAnim : IQualeniaAnim
        {
            private readonly float _time;
            private readonly Action<float> _step;
            private float _start;
            private bool _ended;

            public TimedAnim(float time, Action<float> step)
            {
                _time = time;
                _step = step;
            }

            public void Start()
            {
                _start = Time.time;
                Tick();
            }

            public void Tick()
            {
                if (_ended) return;
                // A duration of zero or less gives 1 at once, so the step ends in Start; otherwise
                // a 2 second anim read 0.5 seconds in gives 0.25, and step receives 1 exactly once
                // since later Ticks return early.
                float t = _time <= 0f ? 1f : Mathf.Clamp01((Time.time - _start) / _time);
                _step(t);
                if (t >= 1f) _ended = true;
            }

            public bool IsEnded { get { return _ended; } }
            public void End() { }
            public void CreateDebug(GameObject o) { o.name = "Animate " + _time; }
        }

        private class DeferredAnim : IQualeniaAnim
        {
            private readonly Func<IQualeniaAnim> _create;
            private IQualeniaAnim _anim;

            public DeferredAnim(Func<IQualeniaAnim> create) { _create = create; }

            public void Start()
            {
                // A null from create falls back to an empty action, so the anim still ends.
                _anim = _create() ?? Empty;
                _anim.Start();
            }

            public void Tick() { _anim.Tick(); }
            /// <summary>
            /// Before Start nothing has been built, so the anim counts as not ended.
            /// </summary>
            public bool IsEnded { get { return _anim != null && _anim.IsEnded; } }
            public void End() { _anim.End(); }
            public void CreateDebug(GameObject o) { o.name = "Defer"; }
        }

        private class SequentialAnim : IQualeniaAnim
        {
            private readonly IQualeniaAnim[] _anims;
            private int _idx;

            public SequentialAnim(IQualeniaAnim[] anims) { _anims = anims.Where(a => a != null).ToArray(); }

            public void Start()
            {
                _idx = 0;
                StartFrom();
            }

            // Starts the current step and moves past every step that ends at once.
            private void StartFrom()
            {
                // When no steps are left, IsEnded becomes true, so an empty or all-instant
                // sequence ends inside Start.
                while (_idx < _anims.Length)
                {
                    _anims[_idx].Start();
                    if (!_anims[_idx].IsEnded) return;
                    _anims[_idx].End();
                    _idx++;
                }
            }

            public void Tick()
            {
                if (_idx >= _anims.Length) return;
                // Only the current step is ticked; when it ends it is ended and the next one
                // started in the same call, so no frame is lost between steps.
                _anims[_idx].Tick();
                if (_anims[_idx].IsEnded)
                {
                    _anims[_idx].End();
                    _idx++;
                    StartFrom();
                }
            }

            public bool IsEnded { get { return _idx >= _anims.Length; } }
            public void End() { }
            public void CreateDebug(GameObject o) { o.name = "Sequential"; }
        }

        private class ParallelAnim : IQualeniaAnim
        {
            private readonly IQualeniaAnim[] _anims;
            /// <summary>
            /// Records which children have been ended, so each child is ticked and ended only once
            /// while the others keep running.
            /// </summary>
            private readonly HashSet<IQualeniaAnim> _ended = new HashSet<IQualeniaAnim>();

            public ParallelAnim(IQualeniaAnim[] anims) { _anims = anims.Where(a => a != null).ToArray(); }

            public void Start()
            {
                foreach (var a in _anims) a.Start();
                // Children that end at once in Start are ended here, before the first Tick.
                Collect();
            }

            public void Tick()
            {
                foreach (var a in _anims)
                {
                    if (!_ended.Contains(a)) a.Tick();
                }
                Collect();
            }

            private void Collect()
            {
                foreach (var a in _anims)
                {
                    if (!_ended.Contains(a) && a.IsEnded)
                    {
                        _ended.Add(a);
                        a.End();
                    }
                }
            }

            /// <summary>
            /// True once every child has ended; with no children it is true straight after
            /// construction.
            /// </summary>
            public bool IsEnded { get { return _ended.Count == _anims.Length; } }
            public void End() { }
            public void CreateDebug(GameObject o) { o.name = "Parallel"; }
        }
    }
}
