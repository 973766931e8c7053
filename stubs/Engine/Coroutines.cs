// Stand-in for the Unity engine, written from the project's calls: coroutines and the yield
// instructions they wait on, resumed by the EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // A wait on a condition that the stand-in's own parts yield (e.g. DOTween's WaitForCompletion).
    internal class WaitCondition : YieldInstruction
    {
        internal readonly Func<bool> done;

        internal WaitCondition(Func<bool> done)
        {
            this.done = done;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    // Counted on the frame clock without time scale (Time.unscaledTime), so that runs are repeatable.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitTime;
        float until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                {
                    until = Time.unscaledTime + waitTime;
                }
                if (Time.unscaledTime < until)
                {
                    return true;
                }
                until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;

        public bool isDone => done;

        public float progress { get; internal set; }

        /// <summary>
        /// This is only stored here. Setting it false does not hold the operation back. Unity keeps
        /// such a load at 0.9 progress and not done until it is set true again.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            if (done)
            {
                return;
            }
            progress = 1f;
            done = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object waitingOn;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool atEndOfFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (Object.IsNull(owner) || !owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "null") + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine, methodName);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.owner == owner)
            {
                c.done = true;
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in running)
            {
                if (c.owner == owner && c.routine == routine)
                {
                    c.done = true;
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in running)
            {
                if (c.owner == owner && c.methodName == methodName)
                {
                    c.done = true;
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running)
            {
                if (c.owner == owner)
                {
                    c.done = true;
                }
            }
        }

        internal static void Clear() => running.Clear();

        // Resumes the coroutines whose wait is over: the ones waiting for the end of the frame, or all others.
        internal static void RunPhase(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || Object.IsNull(c.owner))
                {
                    c.done = true;
                    continue;
                }
                if (c.atEndOfFrame != endOfFrame || !Ready(c))
                {
                    continue;
                }
                Step(c);
            }
            running.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeTime && Time.frameCount > c.yieldFrame;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                case WaitCondition w:
                    return w.done();
                default:
                    return Time.frameCount > c.yieldFrame;
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.owner);
                    c.done = true;
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                c.atEndOfFrame = false;
                c.yieldFrame = Time.frameCount;
                switch (y)
                {
                    case IEnumerator nested:
                        // Runs at once; a CustomYieldInstruction answers "keep waiting" from MoveNext and yields null.
                        c.stack.Push(nested);
                        continue;
                    case Coroutine other when other.done:
                        continue;
                    case AsyncOperation op when op.isDone:
                        continue;
                    case WaitCondition w when w.done():
                        continue;
                    case WaitForSeconds w:
                        c.resumeTime = Time.time + w.seconds;
                        break;
                    case WaitForEndOfFrame _:
                        c.atEndOfFrame = true;
                        // Yielded during the end-of-frame phase: wait for the next frame's end.
                        c.yieldFrame = EngineLoop.InEndOfFrame ? Time.frameCount : Time.frameCount - 1;
                        break;
                }
                c.waitingOn = y;
                return;
            }
        }
    }
}
