/*
 * Popup naming an encounter. The encounter must be assigned before InitPopup runs. DoAction checks
 * clickAllowed, which PopupOpened sets to true.
 */
using com.belvaro;
using EpicServerCore;
using Infrastructure;
using TMPro;

public class ResumeEncounterPopup : PopupBase
{
    public TextMeshProUGUI encounterName;

    public CardScriptData encounter;

    public override void InitPopup()
    {
        encounterName.text = encounter.Name;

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
            QualeniaLogger.LogWarning("[ResumeEncounterPopup] [DoAction] clicking is not allowed yet");
            return;
        }
    }
}
