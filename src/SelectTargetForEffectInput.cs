/*
 * Runs target selection for an effect. Initialize resets the popup and the position counters,
 * schedules the anchor and discard checks, and calls Refresh. Refresh activates the input mode
 * with an evaluator and rebuilds the apply, select and cancel delegates around the current
 * selection. Each click goes through SelectCard, which computes a new selection and re-enters
 * Refresh via RefreshInputMode, so the selection exists only in the captured closures. During
 * evaluation, CheckSelectablePositions records where selectable targets lie; the delayed checks
 * use that to place the popup and possibly open the discard pile.
 */
using System;
using System.Linq;
using com.belvaro;
using System.Collections.Generic;
using EpicServerCore;
using UnityEngine;


public class SelectTargetForEffectInput : MonoBehaviour
{
    public QualeniaInputMode inputMode;
    public TargetedEffectPopup targetedEffectPopup;
    /// <summary>
    /// When set, objects whose parent name contains "Discard" are hidden and ignored on click, and
    /// the max-targets swap never drops one of them.
    /// </summary>
    public bool isDiscard;

    private Action<bool> _applyAction;
    private Action<GameObject> _selectCardAction;
    private Action _cancelAction;

    /// <summary>
    /// Filled by CheckSelectablePositions during evaluation and reset only in Initialize, so they
    /// describe every target evaluated since the mode began.
    /// </summary>
    private bool _targetsInHand = false;
    private bool _targetsInOpponent = false;
    private List<ViewCard> _myActionCardsInDiscard = new List<ViewCard>();
    private int _myActionCardsNotInDiscardCount = 0;
    private int _oppActionsCount = 0;

    #region Scripting API

    public IDisposable Initialize(QualeniaCardSystem cardSystem, TargetedEffectInfo effect, IEnumerable<GameObject> selectedObjects, Action<IEnumerable<EffectTarget>> onApply, Action onSkip, Action onCancel = null, InputFilter inputFilter = null, Func<GameObject, string> customEvaluator = null)
    {
        Battleboard.Instance.Logger.Log("#inputs# [SelectTargetForEffectInput] <<< onCancel = {0}", onCancel);

        // Objects are re-enabled through the animation controller queue rather than directly.
        Battleboard.Instance.cardSystem.animController.Add(
            new DelegateAnim(() => CardsSystemManager.Instance.EnableObjects(1f))
        );

        // The popup starts transparent; CheckAnchor makes it visible once it has been positioned.
        targetedEffectPopup.canvasGroup.alpha = 0;
        // The popup offers cancelling only when a cancel callback is supplied.
        bool isCancelable = onCancel != null;
        targetedEffectPopup.Init(effect, this, isCancelable);
        _targetsInHand = false;
        _targetsInOpponent = false;
        _oppActionsCount = 0;
        _myActionCardsInDiscard = new List<ViewCard>();
        _myActionCardsNotInDiscardCount = 0;

        // Delayed so that evaluation can fill the flags and counters before they are read.
        // CheckDiscardPile runs second and may call CheckAnchor again with changed flags.
        Invoke("CheckAnchor", 0.01f);
        Invoke("CheckDiscardPile", 0.02f);
        return Refresh(cardSystem, effect, selectedObjects, onApply, onSkip, onCancel, inputFilter, customEvaluator);
    }

    public IDisposable Refresh(QualeniaCardSystem cardSystem, TargetedEffectInfo effect, IEnumerable<GameObject> selectedObjects, Action<IEnumerable<EffectTarget>> onApply, Action onSkip, Action onCancel, InputFilter inputFilter, Func<GameObject, string> customEvaluator)
    {
        // if customEvaluator is not null then it should have all the logic of allowed elements, so no need to check againts target types
        if (customEvaluator != null)
        {
            // With a custom evaluator, neither the effect's target list nor the filter decides
            // states.
            inputMode.Activate(cardSystem, customEvaluator);
        }
        else
        {
            inputMode.Activate(cardSystem, o =>
            {
                // Already selected objects show as "Selected", except discard-pile objects in
                // discard mode.
                if (selectedObjects.Contains(o))
                {
                    if (isDiscard && o.transform.parent.gameObject.name.Contains("Discard"))
                    {
                        return "NotViewable";
                    }
                    return "Selected";
                }

                var card = Battleboard.Instance.GetViewCardByGameObject(o);
                // Objects without a view card are evaluated as players.
                if (card == null)
                    return EvaluateStatePlayer(effect, o, inputFilter);

                return EvaluateStateCard(effect, card, inputFilter);
            });
        }

        //----------
        _applyAction = (accepted) =>
        {
            // The validator runs before the accepted check, so it can veto a skip as well as an
            // apply; a veto calls nothing.
            var selectedTargets = GetSelectedTargets(selectedObjects);
            Battleboard.Instance.Logger.Log("#inputs# [SelectTargetForEffectInput] selectedTargets = {0}", selectedTargets.Count);
            if (inputFilter != null && inputFilter.InputFilterValidator != null)
            {
                if (inputFilter.InputFilterValidator(selectedTargets) == false)
                {
                    return;
                }
            }
            // Skipping calls onSkip whatever the count. Accepting needs at least MinTargets, so
            // MinTargets 2 with one object selected only logs a warning and the mode stays.
            if (!accepted)
            {
                onSkip();
            }
            else if (selectedObjects.Count() >= effect.MinTargets)
            {
                onApply(selectedTargets);
            }
            else
            {
                Battleboard.Instance.Logger.LogWarning("#inputs# [SelectTargetForEffectInput] selectedTargets count {0} is not allowed (min is {1})", selectedTargets.Count, effect.MinTargets);
            }
        };

        _cancelAction = () =>
        {
            // Without an onCancel callback, cancelling only logs.
            if (onCancel != null)
            {
                onCancel();
            }
            else
            {
                Battleboard.Instance.Logger.LogWarning("#inputs# [SelectTargetForEffectInput] onCancel action is null");
            }
        };

        //----------
        _selectCardAction = o =>
        {
            // Discard-pile objects cannot be picked in discard mode.
            if (isDiscard && o.transform.parent.gameObject.name.Contains("Discard"))
            {
                return;
            }
            CardsStacker.Instance.UnStackIfPossible(o, withRefresh: true);
            // Clicking an already selected object removes it from the selection.
            if (selectedObjects.Contains(o))
            {
                cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, selectedObjects.Without(o), onApply, onSkip, onCancel, inputFilter, customEvaluator));
            }
            else if (selectedObjects.Count() == effect.MaxTargets)
            {
                // At MaxTargets, the earliest other object is dropped and the new one appended.
                // For example, MaxTargets 1 with [A] selected and B clicked gives [B]. In discard
                // mode, the dropped object is the first one not under a discard parent.
                IEnumerable<GameObject> newSelectedObjects;
                if (isDiscard)
                {
                    newSelectedObjects = selectedObjects.Without(selectedObjects.First(x => x != o && !x.transform.parent.gameObject.name.Contains("Discard"))).Concat(new[] { o });
                }
                else
                {
                    newSelectedObjects = selectedObjects.Without(selectedObjects.First(x => x != o)).Concat(new[] { o });
                }
                cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, newSelectedObjects, onApply, onSkip, onCancel, inputFilter, customEvaluator));
            }
            else
            {
                // Below the limit, the object is simply appended.
                cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, selectedObjects.Concat(new[] { o }), onApply, onSkip, onCancel, inputFilter, customEvaluator));
            }
        };

        //----------
        targetedEffectPopup.UpdateStatus(selectedObjects);
        return inputMode;
    }
    #endregion



    #region Private Logic

    private string EvaluateStateCard(TargetedEffectInfo effect, ViewCard viewcard, InputFilter inputFilter)
    {
        // Discard-pile cards are hidden in discard mode before any other check.
        if (isDiscard && viewcard.transform.parent.gameObject.name.Contains("Discard"))
        {
            return "NotViewable";
        }
        if (viewcard.Card == null) return "NotViewable";

        // If we have a valid input filter cards and the target level is Cards then we check if the clicked card is allowed, if not we bale
        if (inputFilter != null)
        {
            if (inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
            {
                // A card passes the filter when the list holds its StringId or "StringId (Id)". A
                // set assignment name then decides the state without consulting the effect's
                // targets.
                if (inputFilter.AllowedCards.Contains(viewcard.Card.StringId) == false && inputFilter.AllowedCards.Contains(viewcard.Card.StringId + " (" + viewcard.Card.Id + ")") == false)
                {
                    return "NotViewable";
                }
                if (string.IsNullOrEmpty(inputFilter.AllowedAssigment) == false)
                {
                    return inputFilter.AllowedAssigment;
                }
            }
        }
        // Only cards listed among the effect's card targets are selectable, and each such
        // evaluation updates the position counters.
        if (effect.Targets.Any(t => t.TargetType == TargetType.Card && t.Id == viewcard.Card.Id))
        {
            CheckSelectablePositions(viewcard);
            return "Selectable";
        }

        //not allow hand opp cards
        if (viewcard.Card.OwnerId == Battleboard.Instance.oppPlayer.Player.Id && viewcard.Card.Location == CardLocation.Hand)
        {
            // Opponent hand cards are hidden; other cards remain visible but not selectable.
            return "NotViewable";
        }
        return "NotSelectable";
    }

    //---------------------------------
    private string EvaluateStatePlayer(TargetedEffectInfo effect, GameObject o, InputFilter inputFilter)
    {
        var viewPlayer = o.GetComponent<ViewPlayer>();
        if (viewPlayer == null) return "NotViewable";

        if (inputFilter != null)
        {
            if (inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
            {
                // We accept if its a player target and it's allowed
                if (!inputFilter.AllowedCards.Contains("Player" + o.name))
                {
                    return "NotViewable";
                }

                if (string.IsNullOrEmpty(inputFilter.AllowedAssigment) == false)
                {
                    return inputFilter.AllowedAssigment;
                }
            }
        }
        if (effect.Targets.Any(t => t.TargetType == TargetType.Player && t.Id == viewPlayer.Player.Id))
        {
            // A selectable player also counts toward the not-in-discard total, which keeps
            // CheckDiscardPile from opening the discard pile.
            _myActionCardsNotInDiscardCount++;
            return "Selectable";
        }

        return "NotViewable";
    }

    private void CheckSelectablePositions(ViewCard viewcard)
    {
        if (viewcard.Card.OwnerId == Battleboard.Instance.myPlayer.Player.Id && viewcard.Card.Location == CardLocation.Hand)
        {
            _targetsInHand = true;
        }
        if (viewcard.Card.OwnerId != Battleboard.Instance.myPlayer.Player.Id)
        {
            _targetsInOpponent = true;
        }
        if (viewcard.Card.ControllerId == Battleboard.Instance.view.Me.Id)
        {
            if (viewcard.Card.Location == CardLocation.Discard)
            {
                _myActionCardsInDiscard.Add(viewcard);
            }
            else
            {
                _myActionCardsNotInDiscardCount++;
            }
        }
        else
        {
            _oppActionsCount++;
        }
    }

    private void CheckAnchor()
    {
        targetedEffectPopup.canvasGroup.alpha = 1;
        // Hand targets take precedence and move the popup to the top anchor; otherwise opponent
        // targets move it to the bottom. With neither, it keeps its place.
        if (_targetsInHand)
        {
            targetedEffectPopup.anchorsReparenter.Reparent(targetedEffectPopup.popupRect, "top");
        }
        else if (_targetsInOpponent)
        {
            targetedEffectPopup.anchorsReparenter.Reparent(targetedEffectPopup.popupRect, "bottom");
        }
    }

    private void CheckDiscardPile()
    {
        // When every counted target is one of my discard-pile cards, the pile is zoomed open at
        // its first card and the popup is anchored as for opponent targets.
        if (_myActionCardsInDiscard.Count > 0 && _myActionCardsNotInDiscardCount == 0 && _oppActionsCount == 0)
        {
            BattleboardUIController.Instance.ZoomCardsList(_myActionCardsInDiscard[0].gameObject, false);
            _targetsInHand = false;
            _targetsInOpponent = true;
            CheckAnchor();
        }
    }
    #endregion

    public void SelectCard(GameObject o)
    {
        Battleboard.Instance.Logger.Log("#inputs# [SelectCard] o = {0}", o.name);
        _selectCardAction(o);

    }

    private void SelectionIsDone(bool accepted)
    {
        Battleboard.Instance.Logger.Log("#inputs# [SelectionIsDone] accepted = {0}", accepted);
        _applyAction(accepted);
    }

    private void Cancel()
    {

        Battleboard.Instance.Logger.Log("#inputs# [Cancel]");
        _cancelAction();
    }

    // ------
    private QualeniaInputAssignment GetAssigmentByName(string name)
    {
        // Linear search of the mode's assignments by name, falling back to the default assignment
        // when none matches.
        for (int i = 0, f = inputMode.assignments.Length; i < f; i++)
        {
            if (inputMode.assignments[i].name == name) return inputMode.assignments[i];
        }

        return inputMode.defaultAssignment;
    }


    private List<EffectTarget> GetSelectedTargets(IEnumerable<GameObject> selectedObjects)
    {
        Battleboard.Instance.Logger.Log("#inputs# [SelectTargetForEffectInput] <<<");
        List<EffectTarget> result = new List<EffectTarget>();
        // Each object yields a card target if it maps to a view card and a player target if it has
        // a ViewPlayer, so it can add none, one or both.
        foreach (var o in selectedObjects)
        {
            var viewCard = Battleboard.Instance.GetViewCardByGameObject(o);
            if (viewCard != null)
            {
                result.Add(new EffectTarget(viewCard.Card.Id, TargetType.Card));
                Battleboard.Instance.Logger.Log("#inputs# [SelectTargetForEffectInput] card " + viewCard.Card.Id + " is added");
            }
            //--
            var viewPlayer = o.GetComponent<ViewPlayer>();
            if (viewPlayer != null)
            {
                result.Add(new EffectTarget(viewPlayer.Player.Id, TargetType.Player));
                Battleboard.Instance.Logger.Log("#inputs# [SelectTargetForEffectInput] player " + viewPlayer.Player.Id + " is added");
            }
        }
        return result;
    }

}
