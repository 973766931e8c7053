using System;
using TMPro;

/// <summary>
/// A message with one or two buttons, shown through the screen's PopupsManager. A button runs its
/// action; closing the popup is left to the action. The second button is hidden again on close.
/// </summary>
public class InfoMessagePopup : PopupBase
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public ButtonWithTextMesh button;
    public ButtonWithTextMesh button2;

    public void SetTitle(string text)
    {
        title.text = text;
    }

    public void SetDescription(string text)
    {
        description.text = text;
    }

    public void SetButtonText(string text)
    {
        button.SetText(text);
    }

    public void SetButtonAction(Action action)
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => action?.Invoke());
    }

    public void SetButton(string text, Action action)
    {
        SetButtonText(text);
        SetButtonAction(action);
    }

    public void SetButton2(string text, Action action)
    {
        button2.SetText(text);
        button2.onClick.RemoveAllListeners();
        button2.onClick.AddListener(() => action?.Invoke());
        button2.gameObject.SetActive(true);
    }

    protected override void ResetPopup()
    {
        button.onClick.RemoveAllListeners();
        button2.onClick.RemoveAllListeners();
        button2.gameObject.SetActive(false);
    }
}
