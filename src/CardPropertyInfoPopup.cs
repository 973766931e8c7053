using TMPro;

/// <summary>
/// Shows the name and text of a card property (a keyword or a buff) picked from a card's list.
/// </summary>
public class CardPropertyInfoPopup : PopupBase
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;

    public void SetInfo(string name, string text)
    {
        title.text = name;
        description.text = text;
    }
}
