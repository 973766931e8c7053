/*
 * Tutorial version of the standard input. It activates the input mode with an evaluator that
 * allows only filtered cards and players. Every other allowed object gets "Default", and the
 * opponent's hand is hidden. It does not set the UI input status and adds no action-card suffixes.
 */
using System;
using System.Linq;
using UnityEngine;


public class TutorialInput : MonoBehaviour
{
    public QualeniaInputMode inputMode;

    public IDisposable Initialize(QualeniaCardSystem cardSystem, InputFilter inputFilter = null, Func<GameObject, string> customEvaluator = null)
    {
        Battleboard.Instance.Logger.Log("#inputs# [TutorialInput] <<<");
        return Refresh(cardSystem, inputFilter, customEvaluator);
    }

    public IDisposable Refresh(QualeniaCardSystem cardSystem, InputFilter inputFilter, Func<GameObject, string> customEvaluator)
    {
        if (customEvaluator != null)
        {
            inputMode.Activate(cardSystem, customEvaluator);
        }
        else
        {
            // Objects that are not view cards are checked as players instead of being rejected.
            inputMode.Activate(cardSystem, (o) =>
            {
                var viewcard = Battleboard.Instance.GetViewCardByGameObject(o);
                if (viewcard == null)
                    return EvaluateStatePlayer(inputFilter, o);
                return EvaluateStateCard(inputFilter, viewcard);
            });
        }
        return inputMode;
    }

    private string EvaluateStateCard(InputFilter inputFilter, ViewCard viewcard)
    {
        if (viewcard.Card == null)
            return "NotViewable";

        // Filter rules match the standard input: a StringId or "StringId (Id)" entry, with
        // AllowedAssigment taking priority.
        if (inputFilter != null && inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
        {
            if (!inputFilter.AllowedCards.Contains(viewcard.Card.StringId) && 
                !inputFilter.AllowedCards.Contains($"{viewcard.Card.StringId} ({viewcard.Card.Id})"))
                return "NotViewable";

            if (!string.IsNullOrEmpty(inputFilter.AllowedAssigment))
                return inputFilter.AllowedAssigment;
        }
        // Cards owned by the opponent and located in hand are never selectable.
        if(viewcard.Card.OwnerId == Battleboard.Instance.oppPlayer.Player.Id && viewcard.Card.Location == EpicServerCore.CardLocation.Hand)
        {
            return "NotViewable";
        }
        return "Default";
    }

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
