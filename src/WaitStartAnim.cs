using UnityEngine;

/// <summary>
/// A queued step that holds the queue until Release is called.
/// </summary>
public class WaitStartAnim : IQualeniaAnim
{
    private bool _released;

    public void Release()
    {
        _released = true;
    }

    public void Start() { }
    public void Tick() { }
    public bool IsEnded { get { return _released; } }
    public void End() { }
    public void CreateDebug(GameObject o) { o.name = "WaitStartAnim"; }
}
