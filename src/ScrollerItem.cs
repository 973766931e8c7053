using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Tells an element when it comes into or goes out of its scroller's view, and remembers the
/// slot it last had in each scroller.
/// </summary>
public class ScrollerItem : MonoBehaviour
{
    public UnityEvent onVisible = new UnityEvent();
    public UnityEvent onInvisible = new UnityEvent();

    private readonly Dictionary<string, int> _lastIndex = new Dictionary<string, int>();
    private bool _visible = true;

    public bool IsVisible
    {
        get { return _visible; }
    }

    /// <summary>
    /// The slot this element last had in the named scroller, or -1 (the end) if it never was in it.
    /// </summary>
    public int GetIndexForScroller(string scrollerName)
    {
        int idx;
        return _lastIndex.TryGetValue(scrollerName, out idx) ? idx : -1;
    }

    public void SetIndex(string scrollerName, int index)
    {
        _lastIndex[scrollerName] = index;
    }

    public void SetVisible(bool visible)
    {
        if (_visible == visible) return;
        _visible = visible;
        if (visible) onVisible.Invoke();
        else onInvisible.Invoke();
    }
}
