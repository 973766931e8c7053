/*
 * Extends IFlexHandler with left and right button down, up and click callbacks and a double-click
 * callback. Two queries report whether a handler deals with double clicks and with right clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IFlexClick : IFlexHandler
{
	void OnLeftDown(PointerEventData eventData);
	void OnLeftUp(PointerEventData eventData);
	void OnRightDown(PointerEventData eventData);
	void OnRightUp(PointerEventData eventData);
	void OnLeftClick(PointerEventData eventData);
	void OnRightClick(PointerEventData eventData);
	void OnDoubleClick(PointerEventData eventData);
	bool IsHandlesDoubleClick();
	bool IsHandlesRightClick();
}
