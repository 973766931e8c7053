/*
 * Lets code set a pass button's interactable state and trigger its click, logging a warning
 * instead of clicking when it is disabled.
 */
using UnityEngine;

public class PassButtonManager : MonoBehaviour
{
    public ButtonWithTextMesh button;

    public void SetStatus(bool status)
    {
        button.interactable = status;
    }

    public void Click()
    {
        if (button.interactable)
            button.onClick.Invoke();
        else
            com.belvaro.QualeniaLogger.LogWarning("[PassButtonManager] button is not interactable");
    }
}
