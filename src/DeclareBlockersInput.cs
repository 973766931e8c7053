/*
 * Runs the blocker-declaration input. The first block request moves one card to the blocking area
 * and pushes this mode. After that, every select, unselect, apply or cancel goes through four
 * delegates that Refresh rebuilds each time around the current blocker list. Selecting or
 * unselecting a card re-enters Refresh through RefreshInputMode with a grown or shrunk list, so
 * the selection lives only in those captured closures. The evaluator maps each clicked object to
 * an assignment name such as "Block" or "BlockCancel".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using com.belvaro;
using UnityEngine;


/// <summary>
/// Deal with the blockers selection and declarations
/// </summary>
public class DeclareBlockersInput : MonoBehaviour
{
    /// <summary>
    /// Activated with the evaluator and returned as the IDisposable from Initialize and Refresh.
    /// </summary>
    public QualeniaInputMode inputMode;
    /// <summary>
    /// These four delegates are replaced on every Refresh, so the public methods act on the blocker
    /// list of the latest Refresh. They stay null until Refresh has run once.
    /// </summary>
    private Action<CardData> _selectCardAction;
    private Action<CardData> _unSelectCardAction;
    private Action _applyBlockAction;
    private Action _cancelBlockAction;

    // Count de blockers selected
    public int _selectedCardsCount = 0;

    /// <summary>
    /// Entry point used when the mode is pushed; it only logs and hands over to Refresh.
    /// </summary>
    public IDisposable Initialize(QualeniaCardSystem cardSystem, IEnumerable<CardData> blockersCards, InputFilter inputFilter = null, Func<GameObject, string> customEvaluator = null)
    {
        Battleboard.Instance.Logger.Log("#inputs# [DeclareBlockersInput] <<<");
        return Refresh(cardSystem, blockersCards, inputFilter, customEvaluator);
    }

    public IDisposable Refresh(QualeniaCardSystem cardSystem, IEnumerable<CardData> blockersCards, InputFilter inputFilter, Func<GameObject, string> customEvaluator)
    {
        // Input is re-enabled on each refresh. The select, unselect and cancel delegates switch it
        // off while cards move.
        BattleboardUIController.Instance.InputStatus = true;
        
        // Mirrors the size of the current blocker list and is zeroed whenever the mode is left.
        // Zero makes DeclareCardBlock start a new mode instead of adding to this one.
        _selectedCardsCount = blockersCards.Count();

        // A custom evaluator replaces the built-in card evaluation entirely, so the input filter
        // is then not consulted for states.
        if (customEvaluator != null)
        {
            inputMode.Activate(cardSystem, customEvaluator);
        }
        else
        {
            inputMode.Activate(cardSystem, o =>
            {
                var card = Battleboard.Instance.GetViewCardByGameObject(o);
                // Objects without a view card, such as player avatars, get no feedback in this
                // mode.
                if (card == null) return "NotViewable";

                return EvaluateStateCard(inputFilter, card);
            });
        }

        //----------
        _selectCardAction = card =>
        {
            BattleboardUIController.Instance.InputStatus = false;

            // unstack if required
            var viewCardSelected = Battleboard.Instance.GetViewCard(card);
            // The card is unstacked first so it can leave its stack before being moved to the
            // block area.
            CardsStacker.Instance.UnStackIfPossible(viewCardSelected.gameObject);

            // Move to blocking cards
            Battleboard.Instance.MoveCards(new[] { card }, MoveCardReason.Block);

            // Update the count of selected cards
            cardSystem.animController.Add(
                new DelegateAnim(() =>
                {
                    // Queued as a delegate animation rather than run at once. It re-enters Refresh
                    // with this card appended, so blockers [A] plus B give [A, B] and a count of
                    // 2.
                    cardSystem.RefreshInputMode(() => Refresh(cardSystem, blockersCards.Concat(new[] { card }), inputFilter, customEvaluator));
                })
            );
            
            cardSystem.animController.Add(
                new DelegateAnim(() =>
                {
                    CardsSystemManager.Instance.EnableObjects(1f);
                })
            );
        };

        //----------
        _unSelectCardAction = card =>
        {
            BattleboardUIController.Instance.InputStatus = false;

            // unstack if required
            var viewCardSelected = Battleboard.Instance.GetViewCard(card);
            CardsStacker.Instance.UnStackIfPossible(viewCardSelected.gameObject);

            // Move back to play
            Battleboard.Instance.MoveCards(new[] { card }, MoveCardReason.Play);

            // If we have blockers selected then we keep the selection state
            if (blockersCards.Count() > 1)
            {
                // Two or more blockers means at least one remains after removal, so the mode stays
                // and refreshes; for example [A, B] minus A refreshes with [B].
                cardSystem.animController.Add(
                new DelegateAnim(() =>
                {
                    cardSystem.RefreshInputMode(() => Refresh(cardSystem, blockersCards.Without(card), inputFilter, customEvaluator));
                })
                );
            }
            else
            {
                // Update the count of selected cards and exit input mode
                _selectedCardsCount = 0;
                // Removing the only blocker leaves nothing to declare, so the mode is popped
                // without sending a move.
                Battleboard.Instance.cardSystem.PopInputMode();
            }

            cardSystem.animController.Add(
                new DelegateAnim(() =>
                {
                    CardsSystemManager.Instance.EnableObjects(1f);
                })
            );
        };

        _applyBlockAction = () =>
        {
            // A missing filter or validator accepts any list. When the validator rejects the list,
            // nothing happens and the mode stays active with the same blockers.
            if (inputFilter == null || inputFilter.InputFilterValidator == null || inputFilter.InputFilterValidator(blockersCards.ToList()))
            {
                // Update the count of selected cards and execute the move
                _selectedCardsCount = 0;
                // Sends all blocker ids as one move; the mode itself is not popped here.
                Battleboard.Instance.ExecuteMove(new DeclareBlockersMove(blockersCards.Select(c => c.Id).ToList(), 0f), false);
            }
        };


        _cancelBlockAction = () =>
        {
            // Update the count of selected cards and exit input mode
            _selectedCardsCount = 0;
            BattleboardUIController.Instance.InputStatus = false;
            // Every blocker in the captured list goes back to play before the mode is popped.
            Battleboard.Instance.MoveCards(blockersCards.ToArray(), MoveCardReason.Play);
            Battleboard.Instance.cardSystem.PopInputMode();
            cardSystem.animController.Add(
                new DelegateAnim(() =>
                {
                    CardsSystemManager.Instance.EnableObjects(1f);
                })
            );
            // Logs the count after it has been zeroed.
            Battleboard.Instance.Logger.LogWarning("#inputs# [_cancelBlockAction] selected cards = {0}", _selectedCardsCount);

        };

        return inputMode;
    }

    //---------------------------------
    private string EvaluateStateCard(InputFilter inputFilter, ViewCard viewcard)
    {
        // Base state from the input mode, compared below with "Player.InPlay" and "Player.Combat".
        var baseEvaluation = inputMode.EvaluateState(viewcard.gameObject);
        //--- 
        if (viewcard.Card == null) return "NotViewable";

        if (inputFilter != null)
        {
            // If we have a valid input filter cards and the target level is Cards then we check if the clicked card is allowed, if not we bale
            if (inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
            {
                // A card is allowed when the list holds its StringId alone or followed by its Id
                // in parentheses. For StringId "X" and Id 7, either "X" or "X (7)" matches.
                if (inputFilter.AllowedCards.Contains(viewcard.Card.StringId) == false && inputFilter.AllowedCards.Contains(viewcard.Card.StringId + " (" + viewcard.Card.Id + ")") == false)
                {
                    return "NotViewable";
                }
                //-----
                if (baseEvaluation != "Player.InPlay") return "NotViewable";

                // Reaching here means the allowed card is in play. A set assignment name then
                // replaces the usual Block state.
                if (string.IsNullOrEmpty(inputFilter.AllowedAssigment) == false)
                {
                    return inputFilter.AllowedAssigment;
                }
            }
        }

        // Block only the attackers in play and combat zone
        if (viewcard.ActionCard != null && viewcard.ActionCard.CanBlock && baseEvaluation == "Player.InPlay")
        {
            // A card that can block gets "Block" while in play and "BlockCancel" below once in the
            // combat zone, so the same card toggles between declaring and cancelling.
            return "Block";
        }

        // Can cancel if attached to a card
        if (viewcard.ActionCard != null && viewcard.ActionCard.CanBlock && baseEvaluation == "Player.Combat")
        {
            return "BlockCancel";
        }

        // Opponent hand cards stay hidden; any other object gets the neutral state.
        if (viewcard.Card.OwnerId == Battleboard.Instance.oppPlayer.Player.Id && viewcard.Card.Location == CardLocation.Hand)
            return "NotViewable";

        return "Default";
    }

    //---------------------------------
    private string EvaluateStatePlayer(InputFilter inputFilter, GameObject o)
    {
        var player = o.GetComponent<ViewPlayer>();
        if (player == null) return "NotViewable";

        if (inputFilter != null)
        {
            // Player avatars pass a non-empty allowed list only when their object name prefixed
            // with "Player" is listed.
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

        return "Default";
    }

    #region === PUBLIC METHOD -------------------------------------------------

    /// <summary>
    /// With no blockers selected, the card is moved and a new instance of this mode is pushed with
    /// that card alone, which sets the count to 1 through Refresh. Later calls use the select
    /// delegate of the current Refresh instead.
    /// </summary>
    public void DeclareCardBlock(CardData card)
    {
        Battleboard.Instance.Logger.Log("#inputs# [DeclareCardBlock] card = {0}, selected cards = {1}", card.Name, _selectedCardsCount);
        if (_selectedCardsCount == 0)
        {
            BattleboardUIController.Instance.InputStatus = false;

            // unstack if required
            var viewCardSelected = Battleboard.Instance.GetViewCard(card);
            CardsStacker.Instance.UnStackIfPossible(viewCardSelected.gameObject);

            // Move to blocking cards
            Battleboard.Instance.MoveCards(new[] { card }, MoveCardReason.Block);
            // The pushed mode is reached through InputModesManager and initialised with no filter
            // or custom evaluator.
            Battleboard.Instance.cardSystem.PushInputMode(() =>
                    Battleboard.Instance.inputModes.declareBlockersInput.Initialize(Battleboard.Instance.cardSystem, new[] { card })
                , nameof(DeclareBlockersInput));
        }
        else
        {
            _selectCardAction(card);
        }
    }

    /// <summary>
    /// This, ApplyBlock and CancelBlock call delegates that only Refresh sets, so the mode must
    /// have been initialised first.
    /// </summary>
    public void CancelCardBlock(CardData card)
    {
        Battleboard.Instance.Logger.Log("#inputs# [CancelCardBlock] card = {0}", card.Name);
        _unSelectCardAction(card);
    }

    public void ApplyBlock()
    {
        Battleboard.Instance.Logger.Log("#inputs# [ApplyBlock] <<< ");
        _applyBlockAction();
    }

    public void CancelBlock()
    {
        Battleboard.Instance.Logger.Log("#inputs# [CancelBlock] <<< ");
        _cancelBlockAction();
    }


    #endregion === PUBLIC METHOD -------------------------------------------------
}
