/*
 * Rebuilds the deck preview by clearing existing card rows and then creating one
 * CardListElementManager row per card under _contentRoot, each showing that card's in-deck
 * quantity.
 */
using System.Collections.Generic;
using System.Linq;
using DeckBuilder;
using EpicCardsShared;
using UnityEngine;
using com.belvaro;

public class ListDecksCardsPreview : MonoBehaviour
{
    [SerializeField] private RectTransform _contentRoot;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private CardListElementManager _cardPrefab;

    public void FillWithCards(List<DbCard> cardsList)
    {
        // The second OrderBy is a stable sort, so rows end up grouped by expansion and, within an
        // expansion, by alignment.
        var cardsOrdered = cardsList.OrderBy(c => c.alignment).OrderBy(c => c.expansion).ToList();
        QualeniaLogger.Log("[PreviewDeck] cardsList count " + cardsOrdered.Count);
        // Finds every active CardListElementManager in the loaded scenes, not only those under
        // _contentRoot, and Destroy removes them at the end of the frame.
        var rootCards = FindObjectsOfType<CardListElementManager>();

        foreach (var rootCard in rootCards)
        {
            Destroy(rootCard.gameObject);
        }
        for (int i = 0; i < cardsOrdered.Count; i++)
        {
            var cardManager  = Instantiate(_cardPrefab, Vector3.zero, Quaternion.identity, _contentRoot);
            cardManager.Init(null, cardsOrdered[i], true);
            cardManager.UpdateCardCountVisual(cardsOrdered[i].inDeckQuantity);
            
            cardManager.transform.localPosition = Vector3.zero;
        }
    }
}
