/*
 * Drives the declare-attackers input mode: it tracks the cards chosen to attack and gives the mode
 * a state evaluator and a set of actions. DeclareCardAttack pushes the mode with the first
 * attacker. After that, each card added or removed queues an animation step that calls Refresh
 * again with the new card set, rebuilding every closure so it captures that set. The public Apply,
 * Cancel and per-card methods run whichever closures the latest Refresh built, so Refresh must
 * have run first. _selectedCardsCount follows the size of the set and returns to zero when the
 * attack is applied or cancelled, or the last card is withdrawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using UnityEngine;

public class DeclareAttakersInput : MonoBehaviour
{
    public QualeniaInputMode inputMode;

    #region new input

    /// <summary>
    /// Closures rebuilt by every Refresh so they capture the current attacker set, filter and
    /// evaluator.
    /// </summary>
    private Action<CardData> _selectCardAction;
    private Action<CardData> _unSelectCardAction;
    private Action            _applyAttackSeparatelyAction;
    private Action            _applyAttackAction;
    private Action             _cancelAttackAction;
    
    #endregion
    
    #region gameobjects to activate

    /// <summary>
    /// Shown only while more than one card is attacking.
    /// </summary>
    public GameObject attackSeparatelyButton;

    #endregion

    /// <summary>
    /// DeclareCardAttack treats 0 as no attack in progress and pushes a new mode; any other value
    /// adds the card to the current set.
    /// </summary>
    [HideInInspector] public int _selectedCardsCount = 0;

    /// <summary>
    /// Logs, then delegates to Refresh; the returned disposable is the input mode itself.
    /// </summary>
    public IDisposable Initialize(QualeniaCardSystem cardSystem, IEnumerable<CardData> attakersCards,
        InputFilter inputFilter = null,
        Func<GameObject, string> customEvaluator = null)
    {
        Battleboard.Instance.Logger.Log("#inputs# [DeclareAttakersInput] <<<");
        return Refresh(cardSystem, attakersCards, inputFilter, customEvaluator);
    }

    public IDisposable Refresh(QualeniaCardSystem cardSystem, IEnumerable<CardData> attakersCards,
        InputFilter inputFilter, Func<GameObject, string> customEvaluator)
    {
        BattleboardUIController.Instance.InputStatus = true;

        // Counting the set here makes the button and the counter reflect the set this Refresh was
        // given.
        _selectedCardsCount = attakersCards.Count();

        if (attackSeparatelyButton != null)
            attackSeparatelyButton.SetActive(_selectedCardsCount > 1);

        // A custom evaluator replaces the default one, which returns NotViewable for objects
        // without a ViewCard and defers everything else to EvaluateStateCard.
        if (customEvaluator != null)
        {
            inputMode.Activate(cardSystem, customEvaluator);
        }
        else
        {
            inputMode.Activate(cardSystem, (GameObject o) =>
                {
                    ViewCard viewcard = Battleboard.Instance.GetViewCardByGameObject(o);
                    if (viewcard == null)
                    {
                        return "NotViewable";
                    }

                    return EvaluateStateCard(inputFilter, viewcard);
                }
            );
        }

#region new input

        // Moves the card into attack, then queues a refresh with the card appended and a re-enable
        // of objects, so the new state applies after the move animates.
        _selectCardAction = card =>
        {
            BattleboardUIController.Instance.InputStatus = false;

            var viewCard = Battleboard.Instance.GetViewCard(card);
            CardsStacker.Instance.UnStackIfPossible(viewCard.gameObject, false, false);

            
            Battleboard.Instance.MoveCards(new[] {card}, MoveCardReason.Attack);

            cardSystem.animController.Add(
                new DelegateAnim(() =>
                {
                    cardSystem.RefreshInputMode(() =>
                    {
                        return Refresh(cardSystem, attakersCards.Concat(new[] {card}), inputFilter, customEvaluator);
                    });
                }));

            cardSystem.animController.Add(
                new DelegateAnim(() => { CardsSystemManager.Instance.EnableObjects(1f); }));
        };

        // Moves the card back to play; when it was the last attacker, the mode is popped instead
        // of refreshed.
        _unSelectCardAction = card =>
        {
            BattleboardUIController.Instance.InputStatus = false;
            var viewCard = Battleboard.Instance.GetViewCard(card);
            CardsStacker.Instance.UnStackIfPossible(viewCard.gameObject, false, false);

            Battleboard.Instance.MoveCards(new[] {card}, MoveCardReason.Play);

            // A count above 1 means at least one attacker stays after this card leaves.
            if (attakersCards.Count() > 1)
            {
                cardSystem.animController.Add(
                    new DelegateAnim(() =>
                    {
                        cardSystem.RefreshInputMode(() =>
                            Refresh(cardSystem, CommonUtils.Without(attakersCards, card), inputFilter, customEvaluator));
                    }));
            }
            else
            {
                _selectedCardsCount = 0;
                Battleboard.Instance.cardSystem.PopInputMode();
            }

            cardSystem.animController.Add(
                new DelegateAnim(() => { CardsSystemManager.Instance.EnableObjects(1f); }));
        };

        // Both apply actions return silently when the filter's validator rejects the attacker
        // list.
        _applyAttackSeparatelyAction = () =>
        {
            if (inputFilter != null)
            {
                if (inputFilter.InputFilterValidator != null)
                {
                    Debug.LogWarning("[_applyAttackSeparatelyAction] attakersCards = " + attakersCards);

                    bool res = inputFilter.InputFilterValidator(attakersCards.ToList());
                    if (!res)
                        return;
                }
            }

            _selectedCardsCount = 0;
            // Hands the whole set to the board's separate-attack routine instead of sending one
            // combined move.
            Battleboard.Instance.AttackSeparatelyExecute(attakersCards);
        };

        _applyAttackAction = () =>
        {
            if (inputFilter != null)
            {
                if (inputFilter.InputFilterValidator != null)
                {
                    Debug.LogWarning("[_applyAttackAction] attakersCards = " + attakersCards);

                    bool res = inputFilter.InputFilterValidator(attakersCards.ToList());
                    if (!res)
                        return;
                }
            }

            _selectedCardsCount = 0;
            // Sends one DeclareAttackersMove holding the ids of all the attackers.
            Battleboard.Instance.ExecuteMove(
                new DeclareAttackersMove(attakersCards.Select(c => c.Id).ToList(), false), false);
        };

        // Returns every attacker to play, pops the mode, re-enables objects and hides the
        // separate-attack button.
        _cancelAttackAction = () =>
        {
            _selectedCardsCount = 0;
            BattleboardUIController.Instance.InputStatus = false;

            Battleboard.Instance.MoveCards(attakersCards.ToArray(), MoveCardReason.Play);
            Battleboard.Instance.cardSystem.PopInputMode();
            cardSystem.animController.Add(
                new DelegateAnim(() => { CardsSystemManager.Instance.EnableObjects(1f); }));

            if (attackSeparatelyButton != null)
                attackSeparatelyButton.SetActive(false);
            
            Battleboard.Instance.Logger.LogWarning("#inputs# [_cancelAttackAction] selected cards = {0}",
                _selectedCardsCount);
        };

        #endregion

        return inputMode;
    }

    /// <summary>
    /// Order matters: empty slots come first. When the filter lists allowed cards, only listed
    /// cards in Player.InPlay stay visible, matched by StringId or by "StringId (Id)", and
    /// AllowedAssigment can fix their state. Otherwise cards able to attack get Attack in play or
    /// AttackCancel in combat, and opponent cards in hand are hidden.
    /// </summary>
    private string EvaluateStateCard(InputFilter inputFilter, ViewCard viewcard)
    {
        string state = inputMode.EvaluateState(viewcard.gameObject);

        // empty place
        if (viewcard.Card == null)
            return "NotViewable";

        // filter
        if (inputFilter != null && inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
        {
            if (!inputFilter.AllowedCards.Contains(viewcard.Card.StringId) &&
                !inputFilter.AllowedCards.Contains(string.Format("{0} ({1})", viewcard.Card.StringId,
                    viewcard.Card.Id)))
            {
                return "NotViewable";
            }

            if (state != "Player.InPlay")
                return "NotViewable";

            if (!string.IsNullOrEmpty(inputFilter.AllowedAssigment))
                return inputFilter.AllowedAssigment;
        }

        if (viewcard.ActionCard != null && viewcard.ActionCard.CanAttack)
        {
            if (state == "Player.InPlay")
                return "Attack";

            if (state == "Player.Combat")
                return "AttackCancel";
        }

        // cannot see enemy cards in hand
        if (viewcard.Card.OwnerId == Battleboard.Instance.oppPlayer.Player.Id)
        {
            if (viewcard.Card.Location == CardLocation.Hand)
                return "NotViewable";
        }
        
        return "Default";
    }

    /// <summary>
    /// Player version of the filter: an allowed entry is "Player" followed by the object's name.
    /// </summary>
    private string EvaluateStatePlayer(InputFilter inputFilter, GameObject o)
    {
        ViewPlayer viewplayer = o.GetComponent<ViewPlayer>();
        if (viewplayer == null)
        {
            return "NotViewable";
        }

        // filter
        if (inputFilter != null && inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0)
        {
            if (!inputFilter.AllowedCards.Contains("Player" + o.name))
            {
                return "NotViewable";
            }

            if (!string.IsNullOrEmpty(inputFilter.AllowedAssigment))
                return inputFilter.AllowedAssigment;
        }

        return "Default";
    }

    /// <summary>
    /// The first attacker is moved and a new mode is pushed with that card alone; later cards go
    /// through _selectCardAction.
    /// </summary>
    public void DeclareCardAttack(CardData card)
    {
        Battleboard.Instance.Logger.Log("#inputs# [DeclareCardAttack] card = {0}, selected cards = {1}", card.Name,
            _selectedCardsCount);

        if (_selectedCardsCount == 0)
        {
            BattleboardUIController.Instance.InputStatus = false;
            var viewCard = Battleboard.Instance.GetViewCard(card);
            CardsStacker.Instance.UnStackIfPossible(viewCard.gameObject, false, false);

            Battleboard.Instance.MoveCards(new[] {card}, MoveCardReason.Attack);

            Battleboard.Instance.cardSystem.PushInputMode(
                () => Battleboard.Instance.inputModes.declareAttakersInput.Initialize(
                    Battleboard.Instance.cardSystem, new[] {card}, null, null), "DeclareAttakersInput");
        }
        else
        {
            _selectCardAction(card);
        }
    }

    /// <summary>
    /// Delegates to the closure, so a prior Refresh is required.
    /// </summary>
    public void CancelCardAttack(CardData card)
    {
        Battleboard.Instance.Logger.Log("#inputs# [CancelCardAttack] card = {0}", card.Name);
        _unSelectCardAction(card);
    }


    public void ApplyAttackSeparately()
    {
        Battleboard.Instance.Logger.Log("#inputs# [ApplyAttackSeparately] <<< " + Time.realtimeSinceStartup);
        _applyAttackSeparatelyAction();
    }

    /// <summary>
    /// Logs with real time, then runs the closure built by the latest Refresh.
    /// </summary>
    public void ApplyAttack()
    {
        Battleboard.Instance.Logger.Log("#inputs# [ApplyAttack] <<< " + Time.realtimeSinceStartup);
        _applyAttackAction();
    }

    public void CancelAttack()
    {
        Battleboard.Instance.Logger.Log("#inputs# [CancelAttack] <<< ");
        _cancelAttackAction();
    }
}
