/*
 * Fans each pointer event out to the handlers that fit it. The handler set is rebuilt on every
 * event from both arrays and filtered to the interface that event needs: IFlexClick for down, up
 * and click, IFlexPointer for enter and exit, and IFlexDrag for the three drag events. Before a
 * drag begins, pointerDrag is filled in the same way that down, up and click fill in pointerPress.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Receives the pointer events of its object and hands them to its handlers: the components in
/// `triggers` that are IFlexHandlers, and `triggersV2`. The event's pointerPress is this object
/// when the event system gave none.
/// </summary>
public class FlexEventTrigger : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
    IPointerEnterHandler, IPointerExitHandler,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public MonoBehaviour[] triggers = new MonoBehaviour[0];
    public IFlexHandler[] triggersV2 = new IFlexHandler[0];

    private IEnumerable<T> Handlers<T>() where T : class
    {
        // Null arrays count as empty, and unassigned or destroyed entries are dropped by Unity's
        // null check. Components that implement none of the interfaces are skipped by OfType.
        var fromTriggers = (triggers ?? new MonoBehaviour[0]).Where(t => t != null).OfType<T>();
        var fromV2 = (triggersV2 ?? new IFlexHandler[0]).OfType<T>();
        // Materialised at once, so each event works on the handlers as they were when the event
        // arrived.
        return fromTriggers.Concat(fromV2).ToList();
    }

    private PointerEventData Own(PointerEventData e)
    {
        if (e.pointerPress == null) e.pointerPress = gameObject;
        return e;
    }

    public void OnPointerDown(PointerEventData e)
    {
        Own(e);
        foreach (var h in Handlers<IFlexClick>())
        {
            if (e.button == PointerEventData.InputButton.Right) h.OnRightDown(e);
            else h.OnLeftDown(e);
        }
    }

    public void OnPointerUp(PointerEventData e)
    {
        Own(e);
        foreach (var h in Handlers<IFlexClick>())
        {
            if (e.button == PointerEventData.InputButton.Right) h.OnRightUp(e);
            else h.OnLeftUp(e);
        }
    }

    public void OnPointerClick(PointerEventData e)
    {
        Own(e);
        foreach (var h in Handlers<IFlexClick>())
        {
            // A right click reaches only handlers that opt in. The others get nothing, not a left
            // click.
            if (e.button == PointerEventData.InputButton.Right)
            {
                if (h.IsHandlesRightClick()) h.OnRightClick(e);
            }
            else if (e.clickCount == 2 && h.IsHandlesDoubleClick())
            {
                h.OnDoubleClick(e);
            }
            else
            {
                // A double click also lands here when the handler does not take doubles. Such a
                // handler sees both clicks of the pair as left clicks.
                h.OnLeftClick(e);
            }
        }
    }

    public void OnPointerEnter(PointerEventData e)
    {
        foreach (var h in Handlers<IFlexPointer>()) h.OnPointerEnter(e);
    }

    public void OnPointerExit(PointerEventData e)
    {
        foreach (var h in Handlers<IFlexPointer>()) h.OnPointerExit(e);
    }

    public void OnBeginDrag(PointerEventData e)
    {
        // Only pointerDrag is filled in here. Drag, end-drag, enter and exit pass the event on as
        // it came.
        if (e.pointerDrag == null) e.pointerDrag = gameObject;
        foreach (var h in Handlers<IFlexDrag>()) h.OnBeginDrag(e);
    }

    public void OnDrag(PointerEventData e)
    {
        foreach (var h in Handlers<IFlexDrag>()) h.OnDrag(e);
    }

    public void OnEndDrag(PointerEventData e)
    {
        foreach (var h in Handlers<IFlexDrag>()) h.OnEndDrag(e);
    }
}
