/*
 * Extends IFlexHandler with begin, continue and end drag callbacks that take Unity pointer event
 * data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IFlexDrag : IFlexHandler
{

	void OnBeginDrag(PointerEventData eventData);
	void OnEndDrag(PointerEventData eventData);
	void OnDrag(PointerEventData eventData);
}
