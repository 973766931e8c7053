
/*
 * Names the two layouts of a cards list panel: with or without a filter panel.
 */
namespace DeckBuilder
{
    public enum CardsListPanelMode
    {
        WithFilterPanel,
        WithoutFilterPanel
    }
}
