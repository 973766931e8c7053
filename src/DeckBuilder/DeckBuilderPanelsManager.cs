/*
 * Groups inspector references to the deck builder's five panels so the UI controller reaches them
 * through one component.
 */
using UnityEngine;

namespace DeckBuilder
{
	public class DeckBuilderPanelsManager : MonoBehaviour
	{
		public DeckBuilderTopPanel deckBuilderTopPanel;
		public DeckBuilderFilterPanelManager filterPanelManager;
		public CardsListPanelManager cardsListPoolPanelManager;
		public CardsDeckPanelManager cardsInDeckPanelManager;
		public CardViewPanelManager cardViewPanelManager;
	}
}
