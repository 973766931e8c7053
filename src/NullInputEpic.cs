/*
 * Input mode with no interactive states. Objects without card data are hidden, and cards whose
 * base state names "Opp" show only if visible to the opponent. Everything else is neutral.
 */
using UnityEngine;

public class NullInputEpic : QualeniaInputMode
{
    public override string EvaluateState(GameObject o)
    {
        var st = base.EvaluateState(o);
        var card = Battleboard.Instance.GetViewCardByGameObject(o);
        if (card == null)
        {
            return "NotViewable";
        }

        // We don't want to show visual feedback for non viewable cards
        if (card.Card == null) return "NotViewable";

        if (st.IndexOf("Opp") != -1)
        {
            if (card.Card.VisibleToOpponent) return "Default";
            return "NotViewable";
        }

        return "Default";
    }
}
