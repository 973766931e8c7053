/*
 * Shows the outcome of an encounter, read from the POI's EncounterData.EncounterResult. The result
 * is compared case-sensitively against "won", "lost" and "fled". Each known result shows only the
 * continue button with its own label, text and left texture. DoAction restarts the campaign for
 * "lost" and otherwise just hides the panel.
 */
using com.belvaro;
using EpicCampaignCore;
using EpicServerCore;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EncounterResultPanel: PanelBase
{
    // --- Text --------------
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI contentText;
    
    // --- Image -------------
    public RawImage leftBackground;
    public UnityEngine.UI.Image rightBackground;

    // --- Button ------------
    public ButtonWithTextMesh continueButton;
    public ButtonWithTextMesh button1;
    public ButtonWithTextMesh button2;

    private PointOfInterest _poi;
    /// <summary>
    /// Kept from Show so DoAction can branch on the same result the panel displayed.
    /// </summary>
    private string _result;

    public void Show(PointOfInterest poi)
    {
        _poi = poi;
        // Requires EncounterData to be set on the POI; this line dereferences it without a check.
        _result = poi.Content.EncounterData.EncounterResult;

        CardScriptData encounter = CampaignController.Instance.GetEncounter(poi.Content.EncounterName);

        if (_result == "won")
        {
            nameText.text = "BATTLE WON";
            contentText.text = "You were victorious! Gather your spoils, and get ready to march. The end of the Dragonsong is near!";

            continueButton.gameObject.SetActive(true);
            continueButton.SetText("Continue");
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);

            leftBackground.texture = CampaignUIController.Instance.GetCutSceneTexture("angel_of_mercy");
        }
        else if (_result == "lost")
        {
            nameText.text = "BATTLE LOST";
            contentText.text = "You have been defeated. Better luck next time!";

            continueButton.gameObject.SetActive(true);
            // The "Restart" label pairs with the "lost" branch in DoAction.
            continueButton.SetText("Restart");
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);

            leftBackground.texture = CampaignUIController.Instance.GetCutSceneTexture("chomp");
        }
        else if (_result == "fled")
        {
            nameText.text = "FLED BATTLE";
            contentText.text = "You managed to flee the battle (this time), but the end of the Dragonsong is that much closer...";

            continueButton.gameObject.SetActive(true);
            continueButton.SetText("Continue");
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);

            leftBackground.texture = CampaignUIController.Instance.GetCutSceneTexture("bitten");
        }
        else
        {
            // An unknown result still reaches ShowInstantly, so the texts and buttons from the
            // previous Show stay on screen.
            QualeniaLogger.LogError("Incorrect status for EncounterResultPanel");
        }

        ShowInstantly();
    }

    public override void DoAction(string a)
    {
        QualeniaLogger.Log("DoAction");

        // Only a loss triggers RestartCampaign; a win or a flight just closes the panel.
        if (_result == "lost")
        {
            CampaignController.Instance.RestartCampaign();
        }

        HideInstantly();
    }
}
