namespace EpicServerCore
{
    /// <summary>
    /// Why a card moved between locations; the view picks its animation by it.
    /// </summary>
    public enum MoveCardReason
    {
        Move,
        Play,
        Cast,
        Draw,
        Discard,
        Banish,
        Break,
        Attack,
        Block,
        Recall,
        Reveal,
        RevealDeck,
        AddCard,
        AddToken,
        RemoveToken,
        Mulligan
    }

    /// <summary>
    /// How a player passed: a plain pass of this step only (Normal, which the phases also reset to
    /// and also call None), the rest of the turn or combat, automatically, or after using a power.
    /// The phases read "no standing pass" both as PassType != None and as PassType > Normal, so
    /// None and Normal are one value; apart, every reset to Normal skipped the defender's block.
    /// </summary>
    public enum PassEnum
    {
        Normal,
        None = Normal,
        Turn,
        Combat,
        Auto,
        PassedAfterUsingPower
    }

    public enum TargetType
    {
        Card,
        Player
    }

    /// <summary>
    /// When a triggered ability or an ally evaluation fires.
    /// </summary>
    public enum TriggerTime
    {
        EntersPlay,
        StartOfYourTurn,
        EndOfTurn,
        EndOfCombat,
        ThisCardAttacks,
        ThisCardBlocks,
        ThisCardDiscarded,
        ThisChampionBroken,
        ChampionIsBroken,
        ZombieIsBroken,
        NonZombieIsBroken,
        DealsDamage,
        DamagesAnOpponent,
        EntersDiscardPile,
        CardLeavesDiscardPile,
        CardRecalled,
        Loyalty,
        Tribute,
        AllyPlayedGood,
        AllyPlayedEvil,
        AllyPlayedSage,
        AllyPlayedWild
    }

    public enum PowerCostEnum
    {
        Coin,
        Expend,
        Break,
        Health
    }

    /// <summary>
    /// How long a card property lasts: while the card stays in play, or wherever it goes.
    /// </summary>
    public enum PropertyLifeTime
    {
        Everywhere,
        InPlay
    }

    public enum PileCompareType
    {
        More,
        EqualOrMore,
        Less
    }
}
