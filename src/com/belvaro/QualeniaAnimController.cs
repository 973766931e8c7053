using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.belvaro
{
    /// <summary>
    /// Plays queued animations one after another on the frame loop. Each step starts when the one
    /// before it has ended; steps that end at once (delegates) all run in the same frame.
    /// </summary>
    public class QualeniaAnimController : MonoBehaviour
    {
        private readonly Queue<IQualeniaAnim> _queue = new Queue<IQualeniaAnim>();
        private IQualeniaAnim _current;
        private bool _running;

        public bool IsIdle
        {
            get { return _current == null && _queue.Count == 0; }
        }

        public void Add(IQualeniaAnim anim)
        {
            if (anim == null) return;
            _queue.Enqueue(anim);
        }

        public void Add(Action action)
        {
            Add(new DelegateAnim(action));
        }

        /// <summary>
        /// Runs the routine as a coroutine on owner when its turn comes and waits for it to finish.
        /// </summary>
        public void Add(MonoBehaviour owner, IEnumerator routine)
        {
            Add(new CoroutineAnim(owner, routine));
        }

        void Update()
        {
            Run();
        }

        /// <summary>
        /// Advances the queue: starts the next step, ticks it, and moves on while steps end.
        /// A step added by a running step waits behind the steps already queued.
        /// </summary>
        public void Run()
        {
            if (_running) return;
            _running = true;
            try
            {
                while (true)
                {
                    try
                    {
                        if (_current == null)
                        {
                            if (_queue.Count == 0) break;
                            _current = _queue.Dequeue();
                            _current.Start();
                        }
                        else
                        {
                            _current.Tick();
                        }

                        if (!_current.IsEnded) break;
                        var ended = _current;
                        _current = null;
                        ended.End();
                    }
                    catch (Exception e)
                    {
                        // A failing step is dropped so the steps behind it still play.
                        Debug.LogException(e);
                        _current = null;
                    }
                }
            }
            finally
            {
                _running = false;
            }
        }

        /// <summary>
        /// Drops every queued step; the current one is ended.
        /// </summary>
        public void Clear()
        {
            _queue.Clear();
            _current = null;
        }

        private class CoroutineAnim : IQualeniaAnim
        {
            private readonly MonoBehaviour _owner;
            private readonly IEnumerator _routine;
            private bool _done;

            public CoroutineAnim(MonoBehaviour owner, IEnumerator routine)
            {
                _owner = owner;
                _routine = routine;
            }

            public void Start()
            {
                _owner.StartCoroutine(Wrap());
            }

            IEnumerator Wrap()
            {
                yield return _owner.StartCoroutine(_routine);
                _done = true;
            }

            public void Tick() { }
            public bool IsEnded { get { return _done; } }
            public void End() { }
            public void CreateDebug(GameObject o) { }
        }
    }
}
