/*
 * Runs plain actions and coroutines one at a time on a parent MonoBehaviour. The list's head is
 * the step in progress, and each finished step calls StartNext, which drops the head and invokes
 * the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActionQueue
{
    private MonoBehaviour _parent;
    private List<Action> _queue = new List<Action>();

    public ActionQueue(MonoBehaviour parent)
    {
        _parent = parent;
    }

    public bool IsRunning => _queue.Count > 0;

    public void Add(Action act)
    {
        if (IsRunning)
        {
            _queue.Add(() => { act(); StartNext(); });
        }
        else
        {
            // While idle, a plain action runs at once and is never stored, so it does not hold
            // back later additions.
            act();
        }
    }

    public void Add(Func<IEnumerator> f)
    {
        if (IsRunning)
        {
            _queue.Add(() => _parent.StartCoroutine(RunCoroutine(f)));
        }
        else
        {
            _queue.Add(() => _parent.StartCoroutine(RunCoroutine(f)));
            _queue[0]();
        }
    }

    /// <summary>
    /// Remove current action and start the next.
    /// </summary>
    private void StartNext()
    {
        _queue.RemoveAt(0);
        if (IsRunning)
        {
            _queue[0]();
        }
    }

    private IEnumerator RunCoroutine(Func<IEnumerator> f)
    {
        yield return _parent.StartCoroutine(f());
        StartNext();
    }
}
