/*
 * Lets the user drag a popup by pointer while keeping its whole rectangle on screen. The bounds
 * and the grab offset are computed once per drag in OnBeginDrag and applied in each OnDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PopupDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler 
{
    [SerializeField]
    private RectTransform _dragTarget;
    [SerializeField]
    private RectTransform _mainCanvas;
    [SerializeField]
    private Camera _camera;

    private Vector2 _difference;
    private Vector2 _startingPos;
    
    private Vector3 _boundsLower;
    private Vector3 _boundsUpper;

    public void OnBeginDrag(PointerEventData eventData) 
    {
        Vector3 globalMousePos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_mainCanvas, eventData.position, _camera, out globalMousePos);
        // Keeps the offset between pointer and popup so the popup does not jump to put its pivot
        // under the pointer.
        _difference = globalMousePos - new Vector3(_dragTarget.position.x, _dragTarget.position.y);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_mainCanvas, new Vector2(0,0), _camera,out _boundsLower);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_mainCanvas, new Vector2(Screen.width,Screen.height), _camera,out _boundsUpper);

        float popupScale = _dragTarget.transform.lossyScale.x;

        // Shrinks the screen bounds by the popup's size around its pivot. For example, with width
        // 400, pivot x 0.5 and scale 1, the lowest allowed x is 200 units right of the left screen
        // edge and the highest is 200 units left of the right edge.
        _boundsLower += new Vector3(_dragTarget.rect.width * _dragTarget.pivot.x * popupScale,
            _dragTarget.rect.height * _dragTarget.pivot.y * popupScale);
        _boundsUpper -= new Vector3(_dragTarget.rect.width * (1f - _dragTarget.pivot.x) * popupScale,
            _dragTarget.rect.height * (1f - _dragTarget.pivot.y) * popupScale);
    }

    public void OnDrag(PointerEventData eventData) 
    {
        Vector3 globalMousePos;
        // Pointer positions that do not map onto the canvas plane leave the popup where it is.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(_mainCanvas, eventData.position, _camera, out globalMousePos)) 
        {
            float newX = globalMousePos.x - _difference.x;
            float newY = globalMousePos.y - _difference.y;
            // z is pinned to the canvas plane so the popup stays level with the canvas.
            _dragTarget.position = new Vector3(Mathf.Clamp(newX,  _boundsLower.x, _boundsUpper.x), Mathf.Clamp(newY,  _boundsLower.y, _boundsUpper.y), _mainCanvas.position.z);
        }
    }

    public void OnEndDrag(PointerEventData eventData) 
    {
    }
}
