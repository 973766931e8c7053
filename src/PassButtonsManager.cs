/*
 * Turns a host button into a press-and-hold control. Holding it for LongPressTiming seconds, or
 * releasing a right click, slides and fades in a panel of extra pass buttons. Releasing over one
 * of those buttons invokes it. Pointer down starts a coroutine that polls until the hold is long
 * enough or the press ends. Pointer up and exit clear the pending press and kill running tweens.
 * The panel's interactable flag doubles as "panel is open". It and every button become
 * interactable only when the move tween completes, and hiding resets them all.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassButtonsManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public CanvasGroup passesButtonsCanvas;
    /// <summary>
    /// Resting anchored position of the panel; the slide-in starts at this minus buttonsMoveDelta.
    /// </summary>
    public Vector3 passesButtonsBasePosition;
    /// <summary>
    /// Seconds a press must last; zero or less disables hold detection, leaving right click as the
    /// only way to open.
    /// </summary>
    public float LongPressTiming;
    public Vector3 buttonsMoveDelta;
    public float buttonsMoveTime;
    public ButtonWithTextMesh hostButton;
    public ButtonWithTextMesh[] buttons;
    public UnityEvent OnAdditionalButtonsShowed;

    [NonSerialized]
    private PointerEventData _longPressEvent;
    private RectTransform _passesButtonsRectTransform;
    private Tweener _moveTweener;
    private Tweener _alphaTweener;

    /// <summary>
    /// True from pointer down until pointer up or exit; HidePassesPanel does nothing while it is
    /// set.
    /// </summary>
    private bool _mouseDown = false;

    void Awake()
    {
        this._passesButtonsRectTransform = passesButtonsCanvas.gameObject.GetComponent<RectTransform>();
        this._passesButtonsRectTransform.anchoredPosition = passesButtonsBasePosition;
        this.passesButtonsCanvas.interactable = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Presses are ignored while the host is disabled, including the short lock set after each
        // release.
        if (!hostButton.interactable)
            return;

        // Pressing while the panel is open closes it at once before a new hold starts.
        if (this.passesButtonsCanvas.interactable)
        {
            this.HidePassesPanelDo();
        }

        this.StartLongPressRecognize(eventData);
        _mouseDown = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _mouseDown = false;

        this.EndLongPressRecognize();

        // Leaving the host before the panel finished appearing cancels the animation and hides the
        // panel; a fully shown panel stays open.
        if (!this.passesButtonsCanvas.interactable)
        {
            if (this._moveTweener != null)
            {
                this._moveTweener.Kill();
            }

            if (this._alphaTweener != null)
            {
                this._alphaTweener.Kill();
            }

            this.HidePassesPanelDo();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _mouseDown = false;

        this.EndLongPressRecognize();

        if (this._moveTweener != null)
        {
            this._moveTweener.Kill();
        }

        if (this._alphaTweener != null)
        {
            this._alphaTweener.Kill();
        }
        
        // A right-button release opens the panel at once instead of waiting for a hold.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            this.OnLongPress(eventData);
            return;
        }

        if (!this.passesButtonsCanvas.interactable)
        {
            return;
        }

        // A release over nothing does nothing and does not lock the host.
        if (eventData.pointerCurrentRaycast.gameObject == null)
        {
            return;
        }

        com.belvaro.QualeniaLogger.Log("eventData.pointerCurrentRaycast.gameObject = " + eventData.pointerCurrentRaycast.gameObject);

        // The raycast hit is compared with each extra button; only an interactable match is
        // invoked, and the panel is then hidden.
        for (int i = 0; i < this.buttons.Length; i++)
        {
            if (this.buttons[i].gameObject == eventData.pointerCurrentRaycast.gameObject &&
                this.buttons[i].interactable)
            {
                com.belvaro.QualeniaLogger.Log("Invoke onClick for " + this.buttons[i].gameObject.name);
                this.buttons[i].onClick.Invoke();
                this.HidePassesPanel();
                break;
            }
        }

        // The host is disabled and re-enabled 0.01 s later, so OnPointerDown is ignored until
        // EnableHostButton runs.
        this.hostButton.interactable = false;
        Invoke("EnableHostButton", 0.01f);
    }

    public void EnableHostButton()
    {
        this.hostButton.interactable = true;
    }

	public void HidePassesPanel()
	{
		// Hiding is skipped while a press is held.
		if (_mouseDown) return;
        Invoke("HidePassesPanelDo", 0.01f);
    }

	private void HidePassesPanelDo()
	{
		this.passesButtonsCanvas.alpha = 0;
        this.passesButtonsCanvas.interactable = false;
        this.passesButtonsCanvas.blocksRaycasts = false;

        // Disabling each button means a later release over them invokes nothing.
        this.buttons.ToList().ForEach(b => b.interactable = false);
    }

    private void OnLongPress(PointerEventData eventData)
    {
        // Kept non-interactable during the animation, so releases over the buttons do nothing
        // until OnButtonsMoved.
        this.passesButtonsCanvas.interactable = false;

        // With base (0,100) and delta (0,50), the panel starts at (0,50) and tweens to (0,100)
        // over buttonsMoveTime while alpha tweens from 0 to 1.
        this._passesButtonsRectTransform.anchoredPosition = passesButtonsBasePosition - this.buttonsMoveDelta;
        this._moveTweener = this._passesButtonsRectTransform.DOAnchorPos(passesButtonsBasePosition, this.buttonsMoveTime)
            .OnComplete(this.OnButtonsMoved);

        this.passesButtonsCanvas.alpha = 0;
        this._alphaTweener = DOTween.To(this.SetCanvasAlpha, 0.0f, 1.0f, this.buttonsMoveTime);
    }

    private void SetCanvasAlpha(float a)
    {
        this.passesButtonsCanvas.alpha = a;
    }

    private void OnButtonsMoved()
    {
        this.passesButtonsCanvas.alpha = 1;
        this.passesButtonsCanvas.interactable = true;
        this.passesButtonsCanvas.blocksRaycasts = true;
        this._passesButtonsRectTransform.anchoredPosition = passesButtonsBasePosition;

        this.buttons.ToList().ForEach(b => b.interactable = true);

        this.OnAdditionalButtonsShowed.Invoke();
    }

	private void StartLongPressRecognize(PointerEventData eventData)
    {
        // No coroutine starts when LongPressTiming is zero or less.
        if (this.LongPressTiming > 0)
        {
            this._longPressEvent = eventData;
            this.StartCoroutine(WaitForLongPress());
        }
    }

    private void EndLongPressRecognize()
    {
        this._longPressEvent = null;
    }

    IEnumerator WaitForLongPress()
    {
        // Time.time is scaled game time, so the hold duration follows Time.timeScale.
        float start = Time.time;

        while (true)
        {
            if (_longPressEvent == null)
                break;
            
            if (Time.time >= start + this.LongPressTiming)
            {
                this.OnLongPress(_longPressEvent);
                break;
            }

            yield return 0;
        }
    }
}
