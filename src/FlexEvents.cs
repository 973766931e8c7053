/*
 * Wires plain callbacks to UI without inspector set-up. The factory methods wrap callbacks in a
 * private IFlexClick, and SetFlexHandlers installs them on an object's FlexEventTrigger. The
 * trigger then routes left clicks and double clicks into those callbacks, passing the pressed
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Builds flex handlers from actions and sets actions on events.
/// </summary>
public static class FlexEvents
{
    /// <summary>
    /// Makes the action the event's only listener.
    /// </summary>
    public static void SetAction(UnityEvent ev, Action action)
    {
        ev.RemoveAllListeners();
        // Wrapped in a lambda because UnityEvent takes a UnityAction, not an Action.
        ev.AddListener(() => action());
    }

    public static IEnumerable<IFlexHandler> Empty()
    {
        return new IFlexHandler[0];
    }

    public static IEnumerable<IFlexHandler> Click(Action<GameObject> click)
    {
        // With no double-click action, IsHandlesDoubleClick is false, so the trigger sends every
        // left click, the second of a double included, to this action.
        return new IFlexHandler[] { new ClickAction(click, null) };
    }

    /// <summary>
    /// A click and a double click handler.
    /// </summary>
    public static IEnumerable<IFlexHandler> Clicks(Action<GameObject> click, Action<GameObject> doubleClick)
    {
        return new IFlexHandler[] { new ClickAction(click, doubleClick) };
    }

    /// <summary>
    /// Gives the object (adding a trigger if it has none) these handlers only.
    /// </summary>
    public static void SetFlexHandlers(this GameObject o, IEnumerable<IFlexHandler> handlers)
    {
        var trigger = o.GetComponent<FlexEventTrigger>() ?? o.AddComponent<FlexEventTrigger>();
        // Inspector-assigned triggers are cleared as well, so only the given handlers receive
        // events. The handlers sequence is enumerated here, once.
        trigger.triggers = new MonoBehaviour[0];
        trigger.triggersV2 = new List<IFlexHandler>(handlers).ToArray();
    }

    private class ClickAction : IFlexClick
    {
        private readonly Action<GameObject> _click;
        private readonly Action<GameObject> _doubleClick;

        public ClickAction(Action<GameObject> click, Action<GameObject> doubleClick)
        {
            _click = click;
            _doubleClick = doubleClick;
        }

        public void OnLeftClick(PointerEventData eventData)
        {
            // Receives pointerPress, which the trigger has already set to its own object when the
            // event carried none.
            if (_click != null) _click(eventData.pointerPress);
        }

        public void OnDoubleClick(PointerEventData eventData)
        {
            if (_doubleClick != null) _doubleClick(eventData.pointerPress);
        }

        public bool IsHandlesDoubleClick() { return _doubleClick != null; }
        /// <summary>
        /// Right clicks are never taken, so the trigger skips OnRightClick for this handler. The
        /// down and up methods are empty.
        /// </summary>
        public bool IsHandlesRightClick() { return false; }
        public void OnLeftDown(PointerEventData eventData) { }
        public void OnLeftUp(PointerEventData eventData) { }
        public void OnRightDown(PointerEventData eventData) { }
        public void OnRightUp(PointerEventData eventData) { }
        public void OnRightClick(PointerEventData eventData) { }
    }
}
