/*
 * Shows an enlarged card face, set either from a card id alone or from card data. Card data also
 * fills the debug text with the data's string form and the info text with its properties. Clicking
 * closes the panel, once panel clicks are allowed.
 */
using EpicServerCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardViewPanel : PanelBase
{
	public RawImage cardSprite;
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI DebugText;

	public void SetCard(string cardId)
	{
		cardSprite.texture = ArtResources.Instance.GetCardFace(cardId);

	    // The two text fields are optional and are checked for null before use.
	    if (DebugText != null)
	        DebugText.text = string.Empty;

        if (infoText != null)
            infoText.text = string.Empty;
    }

    public void SetCard(CardData cardData)
    {
        cardSprite.texture = ArtResources.Instance.GetCardFace(cardData.StringId);

        if (DebugText != null)
            DebugText.text = cardData.ToString();

        string info = string.Empty;
        // Joins the properties with newlines and adds none at the end, e.g. ["A","B"] gives
        // "A\nB"; an empty array gives an empty string.
        for (int i = 0; i < cardData.Properties.Length; i++)
        {
            if (!string.IsNullOrEmpty(info))
                info += "\n";
            info += cardData.Properties[i];
        }

        if (infoText != null)
            infoText.text = info;
    }

	public void OnClick(int i)
	{
		if (!panelClickAllowed)
		{
			Battleboard.Instance.Logger.LogWarning("[CardViewPanel] click is not allowed yet!");
			return;
		}

		Close();
	    
	}

	public void Close()
	{
		HideInstantly();
	}
}
