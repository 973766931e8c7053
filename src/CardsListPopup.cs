/*
 * Holds the title and two button references for a card list popup; its behaviour comes from
 * PopupBase.
 */
using TMPro;
using UnityEngine.UI;

public class CardsListPopup : PopupBase
{
	public TextMeshProUGUI title;
	public Button topButton;
	public Button bottomButton;
}
