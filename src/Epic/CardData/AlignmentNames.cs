namespace Epic.CardData
{
    /// <summary>
    /// The alignments as CardsDB spells them.
    /// </summary>
    public static class AlignmentNames
    {
        public const string GOOD = "good";
        public const string EVIL = "evil";
        public const string SAGE = "sage";
        public const string WILD = "wild";
    }
}
