namespace EpicTutorial
{
    /// <summary>
    /// What starts a tutorial step: nothing (at once), the game's input handling (before or after
    /// it), a card click, or a panel opening or closing.
    /// </summary>
    public enum StepStartType
    {
        none,
        preinput,
        postinput,
        cardclick,
        panelopen,
        panelclose
    }

    /// <summary>
    /// The input mode a step sets for the cards it highlights.
    /// </summary>
    public enum StepInputMode
    {
        TutorialInput,
        StandardInput,
        SelectTargetForEffectInput,
        AssignDamageInput,
        RefreshAssignDamageInput
    }

    /// <summary>
    /// Where a step's popup is placed; the names are the popup anchors' conditions.
    /// </summary>
    public enum PopupAnchors
    {
        center,
        top,
        topRight,
        right,
        bottomRight,
        bottom,
        left
    }

    public enum PopupSize
    {
        small,
        medium,
        large,
        square
    }
}
