/*
 * The text and buttons are set by the callback handed to InputModes.Create, not when GetInputMode
 * is called. This popup's own object is passed to the mode alongside that callback.
 */
using System;
using qualenia.cardsystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message popup as an input mode: it shows the text with one or two buttons while on top.
/// </summary>
public class InfoPopupInputView : MonoBehaviour
{
    public TextMeshProUGUI description;
    public Button button1;
    public TextMeshProUGUI button1Text;
    public Button button2;
    public TextMeshProUGUI button2Text;

    public IQualeniaInputMode GetInputMode(string text, Action action1, string label1, Action action2 = null, string label2 = null)
    {
        return InputModes.Create(
            "InfoPopup",
            () =>
            {
                description.text = text;
                SetButton(button1, button1Text, action1, label1);
                SetButton(button2, button2Text, action2, label2);
            },
            new[] { gameObject });
    }

    private static void SetButton(Button button, TextMeshProUGUI label, Action action, string text)
    {
        if (button == null) return;
        // A button with no action is hidden, so a one-button popup simply omits action2. A shown
        // button's listeners are replaced rather than added to.
        button.gameObject.SetActive(action != null);
        if (action == null) return;
        if (label != null) label.text = text;
        FlexEvents.SetAction(button.onClick, action);
    }
}
