using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Drags an object over drop zones. While dragging, the drop zone under the pointer is the
/// active one; releasing over it raises Dropped with the dragged object, otherwise the drag just
/// ends.
/// </summary>
public class DragHandler : MonoBehaviour, IFlexDrag
{
    [Serializable]
    public class GameObjectEvent : UnityEvent<GameObject> { }

    public GameObject[] dropZones = new GameObject[0];
    public GameObject activeDropZone;
    public GameObject lastDragTarget;
    public GameObjectEvent Dropped = new GameObjectEvent();
    public UnityEvent DragEnded = new UnityEvent();

    private GameObject _dragged;

    public void OnBeginDrag(PointerEventData eventData)
    {
        _dragged = eventData.pointerDrag;
        activeDropZone = null;
    }

    public void OnDrag(PointerEventData eventData)
    {
        var over = eventData.pointerCurrentRaycast.gameObject;
        var zone = over == null || dropZones == null ? null
            : dropZones.FirstOrDefault(z => z != null && (z == over || over.transform.IsChildOf(z.transform)));
        activeDropZone = zone;
        if (zone != null) lastDragTarget = zone;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (activeDropZone != null)
        {
            Dropped.Invoke(_dragged);
        }
        else
        {
            OnDragEnd();
        }
    }

    public void OnDragEnd()
    {
        _dragged = null;
        DragEnded.Invoke();
    }
}
