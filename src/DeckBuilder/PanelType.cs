/*
 * Names the two deck-builder panel kinds, pool and deck, as a plain enum.
 */
namespace DeckBuilder{
	public enum PanelType{
		pool,
		deck,
	}
	
}
