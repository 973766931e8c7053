namespace Epic.CardData
{
    /// <summary>
    /// The card types as CardsDB spells them.
    /// </summary>
    public static class CardTypes
    {
        public const string EVENT = "event";
    }
}
