using System;
using UnityEngine;

/// <summary>
/// A queued step that runs its action when its turn comes and ends at once.
/// </summary>
public class DelegateAnim : IQualeniaAnim
{
    private readonly Action _action;
    private readonly string _name;
    private bool _ended;

    public DelegateAnim(Action action, string name = null)
    {
        _action = action;
        _name = name;
    }

    public void Start()
    {
        _ended = true;
        if (_action != null) _action();
    }

    public void Tick() { }

    public bool IsEnded { get { return _ended; } }

    public void End() { }

    public void CreateDebug(GameObject o)
    {
        o.name = _name ?? "DelegateAnim";
    }

    public override string ToString()
    {
        return _name ?? "DelegateAnim";
    }
}
