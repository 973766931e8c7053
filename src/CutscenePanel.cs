/*
 * Fills a cutscene panel for a point of interest and picks one of three layouts by testing its
 * content in a fixed order: empty content is a camp, a store type is a town, and an encounter name
 * is an enemy. Show stores the POI in _poi, and DoAction and Button2 read it later, so Show must
 * run before either button handler. DoAction starts the encounter for enemy POIs, and Button2
 * either records a flight or just closes. Every path through the button handlers ends by hiding
 * the panel.
 */
using com.belvaro;
using EpicCampaignCore;
using EpicServerCore;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CutscenePanel: PanelBase
{
    // --- Text --------------
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI contentText;
    public TextMeshProUGUI rulesTitleText;
    public TextMeshProUGUI rule1Text;
    public TextMeshProUGUI rule2Text;

    // --- Image -------------
    public RawImage leftBackground;
    public UnityEngine.UI.Image rightBackground;
    
    public Sprite rightShelterBack;
    public Sprite rightTownBack;
    public Sprite rightEncounterBack;

    // --- Button ------------
    public ButtonWithTextMesh continueButton;
    public ButtonWithTextMesh button1;
    public ButtonWithTextMesh button2;

    private PointOfInterest _poi;

    public void Show(PointOfInterest poi)
    {
        // Kept so the button handlers act on the same POI this call displayed.
        _poi = poi;
        
        // Reset on every call so rule texts from an earlier encounter stay hidden when the panel
        // is reused for a camp, a town, or an encounter with fewer rules.
        rulesTitleText.enabled = false;
        rule1Text.enabled = false;
        rule2Text.enabled = false;

        // Branch order matters: a POI with both a store type and an encounter name is shown as a
        // town. DoAction and Button2 also treat it as a non-encounter, because they test for an
        // empty StoreType first.
        if (_poi.Content.IsEmpty)
        {
            titleText.text = "A place to rest!";
            nameText.text = "TIME TO SET UP CAMP";
            contentText.text =
                $"You have found a sheltered area, perfect to set up camp and to rest up for the next leg of your journey. \n\n Rest easy, but not too long." + 
                $"Another day means you are another day closer to the end of the Dragonsong.";

            // Camp is the only layout that uses the single continue button.
            continueButton.gameObject.SetActive(true);
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);

            leftBackground.texture = CampaignUIController.Instance.GetCutSceneTexture("vital_mission");
            rightBackground.sprite = rightShelterBack;
        }
        else if (!string.IsNullOrEmpty(_poi.Content.StoreType))
        {
            titleText.text = "You reached an inhabited area!";
            nameText.text = "THE TAVERN AWAITS";
            contentText.text = "After a long day, there's nothing better than a good meal. Running into " +
                               "this small town was a blessing, but you might want to spend your time wisely. " +
                               "You could use some supplies for the road, and the dragonsong gets closer to an " +
                               "end with each day spent--so don't linger!";

            // Town swaps the continue button for two labelled buttons.
            continueButton.gameObject.SetActive(false);
            button1.gameObject.SetActive(true);
            button2.gameObject.SetActive(true);

            button1.SetText("Look Around");
            button2.SetText("Leave Town");

            leftBackground.texture = CampaignUIController.Instance.GetCutSceneTexture("priestess_of_angeline");
            rightBackground.sprite = rightTownBack;
        }
        else if (!string.IsNullOrEmpty(_poi.Content.EncounterName))
        {
            // GetEncounter can return null; the else branch then shows the raw encounter name and
            // leaves the left texture as it was.
            CardScriptData encounter = CampaignController.Instance.GetEncounter(_poi.Content.EncounterName);
            titleText.text = "You encountered an enemy!";
            
            if (encounter != null)
            {
                nameText.text = encounter.Name;
                contentText.text = encounter.Description;
                
                QualeniaLogger.Log("encounter.Background= " + encounter.Background);
                leftBackground.texture = CampaignUIController.Instance.GetCutSceneTexture(encounter.Background);
            }
            else
            {
                nameText.text = _poi.Content.EncounterName;
                contentText.text = "Error: not exists yet";
            }
            
            // At most two rules are shown. With three rules, Rules[0] and Rules[1] fill rule1Text
            // and rule2Text, and the third is not displayed.
            if (encounter != null && encounter.Rules.Count > 0)
            {
                rulesTitleText.enabled = true;
                rule1Text.enabled = true;
                
                rule1Text.text = encounter.Rules[0];
                if (encounter.Rules.Count > 1)
                {
                    rule2Text.enabled = true;
                    rule2Text.text = encounter.Rules[1];
                }
            }

            continueButton.gameObject.SetActive(false);
            button1.gameObject.SetActive(true);
            // The Flee button appears only when IsFleeAllowed is true.
            button2.gameObject.SetActive(_poi.Content.IsFleeAllowed);

            button1.SetText("Fight");
            button2.SetText("Flee");

            // Once the encounter has a result other than "Open", the second button is forced
            // visible as "Back" even if fleeing is not allowed. Button2 then only closes the
            // panel.
            if (_poi.Content.EncounterData != null && _poi.Content.EncounterData.EncounterResult != "Open")
            {
                button2.gameObject.SetActive(true);
                button2.SetText("Back");
            }

            rightBackground.sprite = rightEncounterBack;
        }
        else
        {
            // Any other POI logs an error and returns before ShowInstantly, so this call does not
            // show the panel.
            QualeniaLogger.LogError("Incorrect POI for CutscenePanel");
            return;
        }

        ShowInstantly();
    }

    public override void DoAction(string a)
    {
        QualeniaLogger.Log("DoAction");

        // Starts the encounter only for a POI with an encounter name and no store type; for a camp
        // or a town the panel just hides.
        if (string.IsNullOrEmpty(_poi.Content.StoreType) && !string.IsNullOrEmpty(_poi.Content.EncounterName))
        {
            CampaignController.Instance.StartEncounter(_poi);
        }

        HideInstantly();
    }

    public void Button2()
    {
        if (string.IsNullOrEmpty(_poi.Content.StoreType) && !string.IsNullOrEmpty(_poi.Content.EncounterName))
        {
            // Same "not Open" test as in Show, so "Back" closes without changing the stored
            // result.
            if (_poi.Content.EncounterData != null && _poi.Content.EncounterData.EncounterResult != "Open")
            {
                HideInstantly();
                return;
            }
            
            // Otherwise the result is recorded as "Fled" before hiding.
            CampaignController.Instance.SetEncounterResult("Fled");
        }

        HideInstantly();
    }
}
