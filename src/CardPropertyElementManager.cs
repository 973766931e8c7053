/*
 * Shows one named card property as a button that opens a shared info popup with its description.
 * Init passes the name and text through TextIconsMatcher, labels the element and marks
 * non-permanent properties with tempElementColor. OnClick advances the tutorial when one is
 * running, then fills and shows the popup.
 */
using EpicServerCore;
using EpicTutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardPropertyElementManager : MonoBehaviour
{
    public TextMeshProUGUI text;
    public Image borderImage;
    public Color tempElementColor;

    public Button button;

    private CardPropertyInfoPopup _cardPropertyPopup;
    private string _name;
    private string _description;

    public void Init(CardPropertyInfoPopup cardPropertyPopup, string name, string text, BuffTiming timing = BuffTiming.Permanent)
    {
        _cardPropertyPopup = cardPropertyPopup;
        _name = EpicGameController.TextIconsMatcher(name);
        _description = EpicGameController.TextIconsMatcher(text);
        this.text.text = _name;
        if (timing != BuffTiming.Permanent)
        {
            borderImage.color = tempElementColor;
        }
        // The raw name is used here, not the converted one.
        button.gameObject.name = "Button" + name;
    }

    public void OnClick()
    {
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.NextStepStartInput(null, StepStartType.panelopen);
        }
        _cardPropertyPopup.SetInfo(_name, _description);
        _cardPropertyPopup.ShowInstantly();
    }

}
