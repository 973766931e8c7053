namespace darkdraft.ai
{
    /// <summary>
    /// How a draft AI modifier scores a card: by the matching cards drafted, passed, wanted later,
    /// the round, or loyalty to the deck.
    /// </summary>
    public enum CardModifierType
    {
        Drafted,
        Passed,
        FutureDrafts,
        RoundDeduction,
        Loyalty
    }
}
