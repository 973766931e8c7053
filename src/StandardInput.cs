/*
 * Activates the card system's input mode with an evaluator that maps each game object to a state
 * string. A state string is either a custom one or one derived from card location and attack or
 * block ability. An InputFilter can limit play to listed cards and force a state. Initialize only
 * logs and calls Refresh, and the input mode comes back as the IDisposable.
 */
using System;
using System.Linq;
using UnityEngine;

public class StandardInput : MonoBehaviour
{
    public QualeniaInputMode inputMode;

    public IDisposable Initialize(QualeniaCardSystem cardSystem, InputFilter inputFilter = null, Func<GameObject, string> customEvaluator = null)
    {
        Battleboard.Instance.Logger.Log("#inputs# [StandardInput] <<< "+Time.realtimeSinceStartup);
        return Refresh(cardSystem, inputFilter, customEvaluator);
    }

    public IDisposable Refresh(QualeniaCardSystem cardSystem, InputFilter inputFilter, Func<GameObject, string> customEvaluator)
    {
        // Marks input as on in the UI each time the evaluator is set up.
        BattleboardUIController.Instance.InputStatus = true;
        if (customEvaluator != null)
        {
            inputMode.Activate(cardSystem, customEvaluator);
        }
        else
        {
            // The default evaluator treats any object that is not a view card as "NotViewable".
            inputMode.Activate(cardSystem, (o) =>
            {
                var viewcard = Battleboard.Instance.GetViewCardByGameObject(o);
                if (viewcard == null)
                    return "NotViewable";
                return EvaluateStateCard(inputFilter, viewcard);                
            });
        }
        return inputMode;
    }

    private string EvaluateStateCard(InputFilter inputFilter, ViewCard viewcard)
    {
        if (viewcard.Card == null)
            return "NotViewable";

        // A non-empty AllowedCards list limits play to cards listed by StringId alone or as
        // "StringId (Id)", for example "abc (7)". A listed card takes AllowedAssigment when it is
        // set.
        if (inputFilter != null && inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
        {
            if (!inputFilter.AllowedCards.Contains(viewcard.Card.StringId) &&
                !inputFilter.AllowedCards.Contains($"{viewcard.Card.StringId} ({viewcard.Card.Id})"))
            {
                return "NotViewable";
            }

            if (!string.IsNullOrEmpty(inputFilter.AllowedAssigment))
                return inputFilter.AllowedAssigment;
        }

        var stateString = inputMode.EvaluateState(viewcard.gameObject);
        // Action cards get a ".ActionCard" suffix, which becomes ".ActionCard.CanDrag" only in
        // "Player.InPlay" when the card can attack or block. This check comes first, so an action
        // card in the opponent's hand gets "Opp.Hand.ActionCard" rather than being hidden.
        if (viewcard.ActionCard != null)
        {
            if (stateString == "Player.InPlay")
            {
                if (viewcard.ActionCard.CanAttack || viewcard.ActionCard.CanBlock)
                    return stateString + ".ActionCard.CanDrag";
            }

            return stateString + ".ActionCard";
        }
        else if (stateString == "Opp.Hand")
        {
            return "NotViewable";
        }

        return stateString;
    }

    /// <summary>
    /// Player objects need a ViewPlayer component, and with a filter they must be listed as
    /// "Player" plus the object name.
    /// </summary>
    private string EvaluateStatePlayer(InputFilter inputFilter, GameObject o)
    {
        var view = o.GetComponent<ViewPlayer>();
        if (view == null)
            return "NotViewable";

        if (inputFilter != null && inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
        {
            if (!inputFilter.AllowedCards.Contains("Player" + o.name))
                return "NotViewable";

            if (!string.IsNullOrEmpty(inputFilter.AllowedAssigment))
                return inputFilter.AllowedAssigment;
        }

        return "Default";
    }
}
