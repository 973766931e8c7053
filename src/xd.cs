/// <summary>
/// A card with its count in a deck, as ListDecksV2 ranks a deck's cards.
/// </summary>
public class xd<TCard, TCount>
{
    public TCard card;
    public TCount count;

    public xd(TCard card, TCount count)
    {
        this.card = card;
        this.count = count;
    }
}
