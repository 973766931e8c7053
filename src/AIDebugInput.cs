/*
 * Switches the board into AI debug input mode. It turns input on and activates the
 * QualeniaInputMode with a function that gives each object a view-state string. It also stores the
 * done callback that DoneClick invokes. Cards get their state from their action or the given
 * targeted effect, and players only when the effect targets them; working out the state also
 * refreshes the object's AI evaluation display. Initialize only logs before delegating to Refresh,
 * which returns the input mode as the disposable handle.
 */
using UnityEngine;
using EpicServerCore;
using System.Linq;
using System;

public class AIDebugInput : MonoBehaviour
{
    // Components
    public QualeniaInputMode inputMode;

    /// <summary>
    /// Set by Refresh and invoked by DoneClick, so Refresh has to run before DoneClick.
    /// </summary>
    Action _doneAction;

    // Actions
    public IDisposable Initialize(QualeniaCardSystem cardSystem, Action onDone, TargetedEffectInfo effect = null)
    {
        Battleboard.Instance.Logger.Log("#inputs# [AIDebugInput] <<< " + Time.realtimeSinceStartup);

        return Refresh(cardSystem, onDone, effect);
    }

    public IDisposable Refresh(QualeniaCardSystem cardSystem, Action onDone, TargetedEffectInfo effect = null)
    {
        BattleboardUIController.Instance.InputStatus = true;

        inputMode.Activate(cardSystem, (o) =>
            {
                // View() would check if o is Player
                var viewCard = Battleboard.Instance.GetViewCardByGameObject(o);

                if (viewCard == null)
                {
                    // Players are only checked when an effect is given, because their state
                    // depends only on being one of its targets.
                    if (effect != null)
                        return EvaluateStatePlayer(o, effect);

                    return "NotViewable";
                }

                return EvaluateStateCard(viewCard, effect);
            });

        _doneAction = onDone;

        return inputMode;
    }

    public void DoneClick()
    {
        Battleboard.Instance.Logger.Log("#inputs# [DoneClick]");
        _doneAction();
    }

    string EvaluateStateCard(ViewCard viewcard, TargetedEffectInfo effect)
    {
        if (viewcard.Card == null)
            return "NotViewable";

        // Refreshes the evaluation weight shown on the card before the state is chosen. With an
        // effect, this can also clear the card's ActionCard.
        viewcard.UpdateAIDebugView(effect);

        // Show All info if viewcard.Card != null, else show Action with highest eval
        if (viewcard.ActionCard != null || effect != null)
        {
            return "AIActionCard";
        }

        return "Default";
    }

    string EvaluateStatePlayer(GameObject o, TargetedEffectInfo effect)
    {
        // View() would check if o is Player
        var viewPlayer = o.GetComponent<ViewPlayer>();

        if (viewPlayer == null)
            return "NotViewable";

        // If player is the target
        var et = effect.Targets.FirstOrDefault(t => t.TargetType == EpicServerCore.TargetType.Player && t.Id == viewPlayer.Player.Id);
        // Runs even when et is null, so a player that is not targeted has its debug display
        // cleared rather than left stale.
        viewPlayer.UpdateAIDebugView(et);

        if (et != null)
        {
            return "AIActionCard";
        }

        return "NotViewable";
    }
}
