using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One way of taking input on the card table. Activating it gives every object on the table a
/// state (from the evaluator, or by default the name of the scroller it lies in) and assigns it
/// the assignment of that name, or defaultAssignment. Disposing it deactivates it.
/// </summary>
public class QualeniaInputMode : MonoBehaviour, IDisposable
{
    /// <summary>
    /// Set before activation (e.g. to the phase name); places the mode's popup by that condition.
    /// </summary>
    [Serializable]
    public class ModeActiver
    {
        public string condition;
        public ConditionalPopupReparenter reparenter;
    }

    public QualeniaInputAssignment[] assignments = new QualeniaInputAssignment[0];
    public QualeniaInputAssignment defaultAssignment;
    public ModeActiver activer;
    public UnityEvent OnActivated = new UnityEvent();

    protected QualeniaCardSystem cardSystem;
    private Func<GameObject, string> _evaluator;

    public bool IsActive { get; private set; }

    public void Activate(QualeniaCardSystem system, Func<GameObject, string> evaluator)
    {
        cardSystem = system;
        _evaluator = evaluator;
        Activate();
    }

    public virtual void Activate()
    {
        IsActive = true;
        if (cardSystem == null) cardSystem = FindObjectOfType<QualeniaCardSystem>();
        if (activer != null && activer.reparenter != null)
        {
            activer.reparenter.Reparent(activer.condition);
        }
        if (cardSystem != null)
        {
            foreach (var o in cardSystem.AllElements())
            {
                var state = _evaluator != null ? _evaluator(o) : EvaluateState(o);
                var assignment = GetAssignment(state);
                if (assignment != null)
                {
                    assignment.target = o;
                    assignment.Assign();
                }
            }
        }
        OnActivated.Invoke();
    }

    public virtual void Deactivate()
    {
        IsActive = false;
    }

    public void Dispose()
    {
        Deactivate();
    }

    /// <summary>
    /// The name of the scroller the object lies in ("Player.Hand"), or "Default".
    /// </summary>
    public virtual string EvaluateState(GameObject o)
    {
        if (cardSystem != null)
        {
            foreach (var s in cardSystem.scrollers)
            {
                if (s != null && s.elements.Contains(o)) return s.gameObject.name;
            }
        }
        var parent = o.transform.parent;
        var scroller = parent != null ? parent.GetComponent<QualeniaBaseScroller>() : null;
        return scroller != null ? scroller.gameObject.name : "Default";
    }

    public void PushInputMode()
    {
        TableSystem.PushInputMode(this);
    }

    public void PopInputMode()
    {
        TableSystem.PopInputMode();
    }

    private QualeniaCardSystem TableSystem
    {
        get
        {
            if (cardSystem == null) cardSystem = FindObjectOfType<QualeniaCardSystem>();
            return cardSystem;
        }
    }

    private QualeniaInputAssignment GetAssignment(string state)
    {
        if (assignments != null)
        {
            foreach (var a in assignments)
            {
                if (a != null && a.name == state) return a;
            }
        }
        return defaultAssignment;
    }
}
