/// <summary>
/// A card with its count in a deck, as ListDecksV2 ranks a deck's cards.
/// </summary>
public class CardCount<TCard, TCount>
{
    public TCard card;
    public TCount count;

    public CardCount(TCard card, TCount count)
    {
        this.card = card;
        this.count = count;
    }
}
