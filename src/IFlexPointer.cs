/*
 * Extends IFlexHandler with pointer enter and exit callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IFlexPointer : IFlexHandler
{
	void OnPointerEnter(PointerEventData eventData);
	void OnPointerExit(PointerEventData eventData);
}
