/*
 * Card tile in a draft card popup. Init stores the id and shows the card face, a click reports the
 * id to the popup, and Selected toggles the highlight frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class DraftGameCardManager : MonoBehaviour {

  public RawImage cardSprite;
  public GameObject selectionFrame;
  [HideInInspector]
  public DraftGameCardsPopup draftGameCardsPopup;

  private string _cardId;

  public string CardId {
    get {
      return _cardId;
    }
  }

  public void Init(string cardId) {
    _cardId = cardId;

    cardSprite.texture = ArtResources.Instance.GetCardFace(cardId);
  }

  public void OnClick() {
    draftGameCardsPopup.CardClicked(_cardId);
  }

  public void Selected(bool status) {
    selectionFrame.SetActive(status);
  }
}
