/*
 * EveryUpdate runs action through a coroutine on the given behaviour: the loop checks the handle,
 * calls action, then yields one frame. The first call therefore happens inside StartCoroutine, and
 * after Dispose the next check ends the loop without another call.
 */
using System;
using System.Collections;
using UnityEngine;

namespace qualenia.cardsystem
{
    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Calls action every frame while the behaviour runs, until the returned handle is disposed.
        /// </summary>
        public static IDisposable EveryUpdate(this MonoBehaviour mb, Action action)
        {
            var handle = new UpdateHandle();
            mb.StartCoroutine(Loop(action, handle));
            return handle;
        }

        private static IEnumerator Loop(Action action, UpdateHandle handle)
        {
            while (!handle.Disposed)
            {
                action();
                yield return null;
            }
        }

        private class UpdateHandle : IDisposable
        {
            public bool Disposed { get; private set; }

            public void Dispose()
            {
                Disposed = true;
            }
        }
    }
}
