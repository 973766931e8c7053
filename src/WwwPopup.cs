/*
 * Popup with a title and a description text; it accepts clicks as soon as it is initialised.
 */
using TMPro;
using UnityEngine;

public class WwwPopup : PopupBase
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;

    public void Setup(
        string title, 
        string description = ""
    )
    {
        SetTitle(title);
        SetDescription(description);
    }
        
    public void SetTitle(string text)
    {
        title.text = text;
    }
        
    public void SetDescription(string text)
    {
        description.text = text;
    }

    public override void InitPopup()
    {
        // InitPopup goes straight to PopupOpened, so clickAllowed is set when the popups manager
        // shows this popup.
        PopupOpened();
    }

    public override void PopupOpened()
    {
        clickAllowed = true;
    }

    public override void DoAction(string action)
    {
        if (!clickAllowed)
        {
            LoginManager.Instance.Logger.LogWarning("[WwwPopup] [DoAction] clicking is not allowed yet");
            return;
        }
        // Action names match case-insensitively: "exit" pops the current screen of the login
        // navigation, "back" closes this popup through the login controller's popups manager, and
        // anything else is logged.
        switch (action.ToLower())
        {
            case "exit":
                LoginUIController.Instance.navManager.PopScreen(); 
                break;
            case "back":
                LoginUIController.Instance.popups.Close(this);
                break;
            default:
                LoginManager.Instance.Logger.LogWarning("[WwwPopup] [DoAction] Action '" + action + "' is not allowed");
                break;
        }
    }
}
