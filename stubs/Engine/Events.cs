// Stand-in for the Unity engine, written from the project's calls: UnityEvent and UnityAction.
// Listeners added at run time and "persistent" ones (wired in the scene; the host adds them with
// AddPersistentListener) both run on Invoke, the persistent ones first.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState
    {
        Off,
        EditorAndRuntime,
        RuntimeOnly
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> persistent = new List<Delegate>();
        internal readonly List<UnityEventCallState> persistentStates = new List<UnityEventCallState>();
        readonly List<Delegate> runtime = new List<Delegate>();

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index >= 0 && index < persistentStates.Count)
            {
                persistentStates[index] = state;
            }
        }

        // Removes the listeners added at run time; the persistent ones stay, as in the engine.
        public void RemoveAllListeners() => runtime.Clear();

        internal void AddPersistent(Delegate call)
        {
            persistent.Add(call);
            persistentStates.Add(UnityEventCallState.RuntimeOnly);
        }

        internal void AddRuntime(Delegate call)
        {
            if (call != null)
            {
                runtime.Add(call);
            }
        }

        internal void RemoveRuntime(Delegate call) => runtime.Remove(call);

        internal List<Delegate> Calls()
        {
            var calls = new List<Delegate>();
            for (int i = 0; i < persistent.Count; i++)
            {
                if (persistentStates[i] != UnityEventCallState.Off)
                {
                    calls.Add(persistent[i]);
                }
            }
            calls.AddRange(runtime);
            return calls;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddRuntime(call);

        public void RemoveListener(UnityAction call) => RemoveRuntime(call);

        // Stand-in only: a listener as the scene would wire it.
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);

        public void Invoke()
        {
            foreach (Delegate d in Calls())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddRuntime(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveRuntime(call);

        // Stand-in only: a listener as the scene would wire it.
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Calls())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
