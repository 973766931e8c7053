using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose caption is a TextMeshPro text, its own or the first one among its children.
/// </summary>
public class ButtonWithTextMesh : Button
{
    public TextMeshProUGUI textMesh;

    public void SetText(string text)
    {
        if (textMesh == null)
        {
            textMesh = GetComponentInChildren<TextMeshProUGUI>(true);
        }
        textMesh.text = text;
    }
}
