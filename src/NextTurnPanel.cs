/// <summary>
/// Panel whose button advances the battleboard to the next turn and then hides itself, ignoring
/// clicks until panel clicks are allowed.
/// </summary>
public class NextTurnPanel : PanelBase
{
    public void OnNextButtonClick()
    {
        if (!panelClickAllowed)
        {
            Battleboard.Instance.Logger.LogWarning("[NextTurnPanel] click is not allowed yet!");
            return;
        }

        Battleboard.Instance.NextTurn();
        HideInstantly();
    }
}
