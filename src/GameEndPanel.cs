using TMPro;
using UnityEngine;

/// <summary>
/// End-of-game panel holding only the result text.
/// </summary>
public class GameEndPanel : PanelBase
{
    public TextMeshProUGUI title;

    public void SetText(string text)
    {
        this.title.text = text;
    }
}
