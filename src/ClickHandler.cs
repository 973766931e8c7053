/*
 * Turns a left click into a UnityEvent carrying the event's pointerPress object. Every other
 * IFlexClick callback is an empty virtual that a subclass may override.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Raises LeftClick (with the clicked object) on a left click; the scene wires what it does.
/// </summary>
public class ClickHandler : MonoBehaviour, IFlexClick
{
    /// <summary>
    /// A non-generic subclass is what lets Unity serialize the event and show it in the Inspector.
    /// </summary>
    [Serializable]
    public class GameObjectEvent : UnityEvent<GameObject> { }

    public GameObjectEvent LeftClick = new GameObjectEvent();

    public virtual void OnLeftClick(PointerEventData eventData)
    {
        LeftClick.Invoke(eventData.pointerPress);
    }

    public virtual void OnLeftDown(PointerEventData eventData) { }
    public virtual void OnLeftUp(PointerEventData eventData) { }
    public virtual void OnRightDown(PointerEventData eventData) { }
    public virtual void OnRightUp(PointerEventData eventData) { }
    public virtual void OnRightClick(PointerEventData eventData) { }
    public virtual void OnDoubleClick(PointerEventData eventData) { }
    /// <summary>
    /// Both queries return false here, so a subclass has to override them to report those clicks as
    /// handled.
    /// </summary>
    public virtual bool IsHandlesDoubleClick() { return false; }
    public virtual bool IsHandlesRightClick() { return false; }
}
