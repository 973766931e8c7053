using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Lets the player swipe from the shown card to its neighbours (in a scroller or a list). A
/// horizontal swipe longer than minSwipe moves one card and calls the callback with it.
/// </summary>
public class CardSwipeManager : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public float minSwipe = 50f;

    private IList<GameObject> _cards = new List<GameObject>();
    private GameObject _current;
    private Action<GameObject> _onSwipe;
    private Vector2 _start;

    public GameObject Current
    {
        get { return _current; }
    }

    public void Init(GameObject current, QualeniaBaseScroller scroller, Action<GameObject> onSwipe = null)
    {
        Init(current, scroller != null ? (IList<GameObject>)scroller.elements : new List<GameObject> { current }, onSwipe);
    }

    /// <summary>
    /// A null onSwipe keeps the callback given before.
    /// </summary>
    public void Init(GameObject current, IList<GameObject> cards, Action<GameObject> onSwipe = null)
    {
        _current = current;
        _cards = cards;
        if (onSwipe != null) _onSwipe = onSwipe;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _start = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        float dx = eventData.position.x - _start.x;
        if (Mathf.Abs(dx) < minSwipe) return;
        Swipe(dx < 0 ? 1 : -1);
    }

    /// <summary>
    /// Moves delta cards along; nothing happens past either end.
    /// </summary>
    public void Swipe(int delta)
    {
        int idx = _cards.IndexOf(_current) + delta;
        if (idx < 0 || idx >= _cards.Count) return;
        _current = _cards[idx];
        if (_onSwipe != null) _onSwipe(_current);
    }
}
