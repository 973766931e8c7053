/*
 * Base popup with instant show and hide. Opening restores the default position and re-enables
 * clicks after a tenth of a second. Closing resets the position, blocks clicks, runs the
 * ResetPopup hook and deactivates the object.
 */
using UnityEngine;
using DG.Tweening;

public class PopupBase : UIBase
{
    [HideInInspector] public PopupsManager popupsManager;
    [HideInInspector] public Vector3 defaultLocalPosition;
    [HideInInspector] public bool isBlocker = false;

    protected bool sizeInited;
    protected bool inHideProcess = false;

    public void ShowInstantly()
    {
        if (inHideProcess)
        {
            // Stops a running tween without completing it, so a hide in progress cannot finish
            // after the popup is shown.
            transform.DOKill(false);
            inHideProcess = false;
        }
        gameObject.SetActive(true);
        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        PopupOpened();
    }

    public void HideInstantly()
    {
        // Unity objects compare equal to null once destroyed, so this skips deactivation on a
        // destroyed popup.
        if (this != null && gameObject != null)
        {
            gameObject.SetActive(false);
        }

        PopupClosed();
        inHideProcess = false;
    }

    public virtual void PopupOpened()
    {
        Vector3 endPosition = defaultLocalPosition;
        transform.localPosition = endPosition;

        Invoke("AllowClick", .1f);
    }

    private void AllowClick()
    {
        clickAllowed = true;
    }

    public void Close()
    {
        UIController.popups.Close(this, true);
    }

    public void PopupClosed()
    {
        if (this == null) return;

        transform.localPosition = defaultLocalPosition;
        clickAllowed = false;
        ResetPopup();
        gameObject.SetActive(false);
    }

    protected virtual void ResetPopup()
    {
        
    }

    public virtual void InitPopup()
    {
        PopupOpened();
    }

    protected virtual void InitSpecialElements()
    {
        
    }

    public virtual void DoAction(string actionType = "")
    {
    }
}
