using DeckBuilder.Legacy;

namespace DeckBuilder
{
    public enum CardsListPanelMode
    {
        WithFilterPanel,
        WithoutFilterPanel
    }
}
