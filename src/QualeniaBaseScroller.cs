using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using UnityEngine;

/// <summary>
/// An ordered row of objects (a hand, a pile, a lane). Each element sits at its slot, `spacing`
/// apart from the one before; with `visibleCount` above zero only that many slots are in view and
/// the row scrolls. An element belongs to one scroller at a time: taking it into this one (with
/// reparent on) removes it from the scroller it was in.
/// </summary>
public class QualeniaBaseScroller : MonoBehaviour
{
    public List<GameObject> elements = new List<GameObject>();
    public bool reparent = true;
    public float scrollTime = 0.3f;
    public Vector3 spacing = new Vector3(1f, 0f, 0f);
    public int visibleCount;
    public QualeniaAnimController animController;

    protected int scrollOffset;

    public QualeniaAnimController AnimController
    {
        get
        {
            if (animController == null)
            {
                var system = GetComponentInParent<QualeniaCardSystem>();
                if (system != null) animController = system.animController;
            }
            return animController;
        }
    }

    /// <summary>
    /// Replaces the elements at once and places them.
    /// </summary>
    public void ResetElements(GameObject[] newElements)
    {
        InitializeElements(newElements);
    }

    public void InitializeElements(IEnumerable<GameObject> newElements)
    {
        elements = new List<GameObject>();
        foreach (var e in newElements)
        {
            Take(e, elements.Count);
        }
        scrollOffset = 0;
        Layout();
    }

    /// <summary>
    /// Appends the object; an element already here keeps its place.
    /// </summary>
    public void AddElement(GameObject o)
    {
        if (elements.Contains(o)) return;
        Take(o, elements.Count);
    }

    /// <summary>
    /// Puts the object at index (clamped; below zero means the end). Used by the move animation.
    /// </summary>
    public void InsertElement(GameObject o, int index)
    {
        elements.Remove(o);
        if (index < 0 || index > elements.Count) index = elements.Count;
        Take(o, index);
    }

    public void RemoveElement(GameObject o)
    {
        elements.Remove(o);
    }

    /// <summary>
    /// Lays the elements out again, taking newElements as the elements when given. The
    /// membership changes now; the returned step lasts the time the elements take to reach their
    /// slots (a negative time means scrollTime).
    /// </summary>
    public IQualeniaAnim Refresh(float time = -1f, GameObject[] newElements = null)
    {
        if (newElements != null)
        {
            elements = new List<GameObject>();
            foreach (var e in newElements)
            {
                Take(e, elements.Count);
            }
        }
        ClampScroll();
        Layout();
        return QualeniaWaitAnim.Delay(time < 0f ? scrollTime : time);
    }

    /// <summary>
    /// Where the slot at index is, relative to this scroller.
    /// </summary>
    public virtual TransformLocalStruct GetLoc(int index)
    {
        return new TransformLocalStruct(spacing * (index - scrollOffset), Quaternion.identity, Vector3.one);
    }

    public virtual bool IsInView(int index, bool fully)
    {
        if (visibleCount <= 0) return true;
        return index >= scrollOffset && index < scrollOffset + visibleCount;
    }

    public bool IsScrollableUp
    {
        get { return visibleCount > 0 && scrollOffset + visibleCount < elements.Count; }
    }

    public bool IsScrollableDown
    {
        get { return scrollOffset > 0; }
    }

    /// <summary>
    /// Scrolls by delta steps, never past either end.
    /// </summary>
    public virtual void SafeScrollBy(int delta)
    {
        scrollOffset += delta * ScrollStep;
        ClampScroll();
        Layout();
    }

    protected virtual int ScrollStep
    {
        get { return 1; }
    }

    protected virtual int MaxScroll
    {
        get { return visibleCount <= 0 ? 0 : Mathf.Max(0, elements.Count - visibleCount); }
    }

    protected void ClampScroll()
    {
        scrollOffset = Mathf.Clamp(scrollOffset, 0, MaxScroll);
    }

    private void Take(GameObject o, int index)
    {
        if (o == null) return;
        if (reparent)
        {
            var parent = o.transform.parent;
            var from = parent != null ? parent.GetComponent<QualeniaBaseScroller>() : null;
            if (from != null && from != this)
            {
                from.elements.Remove(o);
            }
            o.transform.SetParent(transform, false);
        }
        elements.Insert(index, o);
    }

    /// <summary>
    /// Places every element at its slot and tells each one whether it is in view.
    /// </summary>
    protected void Layout()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            var e = elements[i];
            if (e == null) continue;
            if (reparent)
            {
                GetLoc(i).SetTransform(e.transform);
            }
            var item = e.GetComponent<ScrollerItem>();
            if (item != null)
            {
                item.SetIndex(gameObject.name, i);
                item.SetVisible(gameObject.activeInHierarchy && IsInView(i, false));
            }
        }
    }
}
