using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using UnityEngine;

/// <summary>
/// The card table: its scrollers (found by name among its children), the animation queue the
/// view plays through, and the stack of input modes. The top input mode decides what each object
/// on the table does when it is clicked or dragged.
/// </summary>
public class QualeniaCardSystem : MonoBehaviour
{
    public QualeniaAnimController animController;
    public QualeniaBaseScroller[] scrollers;

    private readonly Dictionary<string, QualeniaBaseScroller> _byName = new Dictionary<string, QualeniaBaseScroller>();
    private readonly List<InputEntry> _inputs = new List<InputEntry>();

    /// <summary>
    /// An input mode in the stack: either a mode component, or a factory that activates a mode
    /// and returns the handle that ends it.
    /// </summary>
    private class InputEntry
    {
        public string name;
        public QualeniaInputMode mode;
        public Func<IDisposable> factory;
        public IDisposable handle;
    }

    void Awake()
    {
        if (animController == null)
        {
            animController = GetComponent<QualeniaAnimController>() ?? gameObject.AddComponent<QualeniaAnimController>();
        }
        FindScrollers();
    }

    private void FindScrollers()
    {
        scrollers = GetComponentsInChildren<QualeniaBaseScroller>(true);
        foreach (var s in scrollers)
        {
            if (!_byName.ContainsKey(s.gameObject.name)) _byName[s.gameObject.name] = s;
            if (s.animController == null) s.animController = animController;
        }
    }

    public QualeniaBaseScroller GetScroller(string name)
    {
        QualeniaBaseScroller s;
        if (!_byName.TryGetValue(name, out s) || s == null)
        {
            FindScrollers();
            _byName.TryGetValue(name, out s);
        }
        if (s == null)
        {
            QualeniaLogger.LogWarning("[QualeniaCardSystem] no scroller named " + name);
        }
        return s;
    }

    /// <summary>
    /// Makes name refer to the given scroller from now on.
    /// </summary>
    public void SetScroller(string name, QualeniaBaseScroller scroller)
    {
        _byName[name] = scroller;
        if (!scrollers.Contains(scroller))
        {
            scrollers = scrollers.Concat(new[] { scroller }).ToArray();
        }
    }

    /// <summary>
    /// Every object lying in a scroller of the table.
    /// </summary>
    public IEnumerable<GameObject> AllElements()
    {
        return scrollers.Where(s => s != null).SelectMany(s => s.elements).Where(e => e != null).Distinct().ToList();
    }

    public string CurrentInputModeName
    {
        get { return _inputs.Count == 0 ? null : _inputs[_inputs.Count - 1].name; }
    }

    // ----- input modes -----

    public void SetInputMode(QualeniaInputMode mode)
    {
        ClearInputs();
        Push(new InputEntry { name = mode.name, mode = mode });
    }

    public void SetInputMode(Func<IDisposable> factory, string name)
    {
        ClearInputs();
        Push(new InputEntry { name = name, factory = factory });
    }

    public void PushInputMode(QualeniaInputMode mode)
    {
        DeactivateTop();
        Push(new InputEntry { name = mode.name, mode = mode });
    }

    public void PushInputMode(Func<IDisposable> factory, string name)
    {
        DeactivateTop();
        Push(new InputEntry { name = name, factory = factory });
    }

    /// <summary>
    /// Ends the top mode and activates the one under it again.
    /// </summary>
    public void PopInputMode()
    {
        if (_inputs.Count == 0) return;
        var top = _inputs[_inputs.Count - 1];
        _inputs.RemoveAt(_inputs.Count - 1);
        End(top);
        if (_inputs.Count > 0)
        {
            Activate(_inputs[_inputs.Count - 1]);
        }
    }

    /// <summary>
    /// Replaces the top mode's factory (its state changed) and activates it again.
    /// </summary>
    public void RefreshInputMode(Func<IDisposable> factory)
    {
        if (_inputs.Count == 0)
        {
            Push(new InputEntry { name = "Refresh", factory = factory });
            return;
        }
        var top = _inputs[_inputs.Count - 1];
        top.factory = factory;
        top.mode = null;
        Activate(top);
    }

    private void Push(InputEntry e)
    {
        _inputs.Add(e);
        Activate(e);
    }

    private void Activate(InputEntry e)
    {
        if (e.mode != null)
        {
            e.mode.Activate(this, null);
            e.handle = e.mode;
        }
        else
        {
            e.handle = e.factory();
        }
    }

    private void DeactivateTop()
    {
        if (_inputs.Count == 0) return;
        var top = _inputs[_inputs.Count - 1];
        var mode = top.handle as QualeniaInputMode;
        if (mode != null) mode.Deactivate();
    }

    private void End(InputEntry e)
    {
        if (e.handle != null) e.handle.Dispose();
        e.handle = null;
    }

    private void ClearInputs()
    {
        for (int i = _inputs.Count - 1; i >= 0; i--)
        {
            End(_inputs[i]);
        }
        _inputs.Clear();
    }
}
