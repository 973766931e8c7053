/*
 * Displays a warning that closes through popupsManager when DoAction receives "ok" in any letter
 * case. Clicks are allowed as soon as the popup opens.
 */
using System;
using com.belvaro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class WarningMessagePopup : PopupBase {

    public Button okButton;

    public override void InitPopup() {

        PopupOpened();
    }

    public override void PopupOpened() {
        clickAllowed = true;
    }

    /// <summary>
    /// Any other action name only logs a warning and leaves the popup open.
    /// </summary>
    public override void DoAction(string action) {

        if (!clickAllowed) {
            QualeniaLogger.LogWarning("[WarningMessagePopup] [DoAction] clicking is not allowed yet");
            return;
        }

        switch (action.ToLower()) {
            case "ok":
                popupsManager.Close(this, true);
                break;
            default:
                QualeniaLogger.LogWarning("[WarningMessagePopup] [DoAction] Action '" + action + "' is not allowed");
                break;
        }
    }

}
