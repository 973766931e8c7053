using UnityEngine;

/// <summary>
/// A path a card takes on its way into one of the toScroller scrollers: it passes the waypoints
/// (if any) and the move lasts `time` seconds longer.
/// </summary>
public class QualeniaScrollerTransition : MonoBehaviour
{
    public QualeniaBaseScroller[] toScroller;
    public Transform[] waypoints;
    public float time;

    protected bool Contains(QualeniaBaseScroller[] scrollers, QualeniaBaseScroller s)
    {
        if (scrollers == null) return false;
        foreach (var x in scrollers)
        {
            if (x == s) return true;
        }
        return false;
    }
}
