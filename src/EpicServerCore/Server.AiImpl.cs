/*
 * Drives a computer player by answering prompts from a ViewBase with simple moves. Each prompt
 * handler first returns if the AI has already passed in this phase. Most handlers then play the
 * first playable card once and pass. DoMain may also declare one attacker, DoBlock only declares
 * one blocker, and the damage handlers assign damage and then pass. Pass clears the per-pass
 * flags, and initiativePassed is cleared only when the view reports a different phase, so the AI
 * acts again in each new phase.
 */
using System.Collections.Generic;
using System.Linq;
using com.belvaro;

namespace EpicServerCore
{
    public class AiViewImpl
    {
        public readonly ViewBase view;
        /// <summary>
        /// Last phase seen, used only to detect a change of phase.
        /// </summary>
        private PhaseInfo lastPhaseInfo;
        /// <summary>
        /// Set by Pass and cleared on a phase change; while it is set, every prompt handler does
        /// nothing.
        /// </summary>
        private bool initiativePassed;

        /// <summary>
        /// Per-pass flags: each one allows its action once until Pass calls Reset.
        /// </summary>
        private bool blocked;
        private bool cardsPlayed;
        private bool attacked;

        public AiViewImpl(IGameController server)
        {
            // Each view event is routed to one handler below, and all moves go back through
            // view.GameController with false as the second argument.
            view = new ViewBase(server);

            view.AssignDamageOppAction += DoAssignDamageOpp;
            view.AssignDamageCurrAction += DoAssignDamageCurr;
            view.AttackCurrAction += DoAttackCurrent;
            view.AttackOppAction += DoAttackOpp;
            view.BlockAction += DoBlock;
            view.BlockCurrAction += DoBlockCurr;
            view.BlockOppAction += DoBlockOpp;
            view.OppEndPhaseAction += DoOppEndPhase;
            view.MainAction += DoMain;
            view.NullInputAction += NullInput;
            view.ResolveTriggersAction += ViewOnResolveTriggersAction;
            view.SetPhaseAction += View_SetPhaseAction;
        }

        private void View_SetPhaseAction(PhaseInfo phaseInfo)
        {
            // The first phase report only records the phase; the flag is not touched until a later
            // report differs.
            if (lastPhaseInfo != null && lastPhaseInfo.Phase != phaseInfo.Phase)
            {
                initiativePassed = false;
            }

            lastPhaseInfo = phaseInfo;
        }
        
        private void ViewOnResolveTriggersAction(List<EffectInfo> effectContexts, EffectQueueEnum queueEnum)
        {
            if (effectContexts == null)
            {
                return;
            }

            // Only the first pending effect is answered. A targeted effect gets its first
            // MinTargets targets, so with MinTargets 2 out of five offered, the first two are
            // picked. A choice effect gets option 0, and anything else is resolved plainly.
            var effectInfo = effectContexts.First();
            var targetedEffectInfo = effectInfo as TargetedEffectInfo;
            if (targetedEffectInfo != null)
            {
                var tagetsList = targetedEffectInfo.Targets.Take(targetedEffectInfo.MinTargets).ToList();
                view.GameController.ExecuteMove(new ResolveTargetedEffectMove(targetedEffectInfo.Id, tagetsList), false);
            }
            else if (effectInfo is ChoiceEffectInfo)
            {
                view.GameController.ExecuteMove(new ResolveChoiceEffectMove(effectInfo.Id, 0), false);
            }
            else
            {
                view.GameController.ExecuteMove(new ResolveEffectMove(effectInfo.Id), false);
            }
        }

        protected void DoAssignDamageOpp(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            // Damage is assigned and the AI then passes at once, without playing cards.
            view.GameController.ExecuteMove(new AssignDamageMove(GetValidDamage(cards)), false);

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "AssignDamageOpp finished");
            Pass();
        }

        private void Pass()
        {
            if (initiativePassed)
            {
                return;
            }

            // The flag is set before PassMove is sent, so a handler called again during that move
            // returns at once.
            initiativePassed = true;
            Reset();
            view.GameController.ExecuteMove(new PassMove(PassEnum.Normal), false);
        }

        /// <summary>
        /// Spends the player's total offense across damage targets in order, breakthrough first.
        /// For example, take offense 5, breakthrough 3, and targets needing 2 and 4. The first
        /// target gets 2 breakthrough, leaving 3 offense and 1 breakthrough. The second target is
        /// not under the breakthrough left, so it gets 1 breakthrough and 3 - 1 = 2 normal, leaving
        /// 0 offense.
        /// </summary>
        private List<DamageAssignment> GetValidDamage(IList<ActionCard> cards)
        {
            var results = new List<DamageAssignment>();
            var offenseLeft = view.Me.TotalOffense;
            var breakthroughLeft = view.Me.TotalBreakthrough;

            if (offenseLeft <= 0)
            {
                return results;
            }

            foreach (var target in cards.Where(c => c.AssignDamageTarget))
            {
                if (offenseLeft <= 0)
                {
                    break;
                }
                // The test is strictly less than, so a minimum equal to the breakthrough left goes
                // to the branch below.
                if (target.MinDamage < breakthroughLeft)
                {
                    results.Add(new DamageAssignment
                    {
                        Card = target.Card,
                        BreakthroughDamage = target.MinDamage
                    });
                    breakthroughLeft -= target.MinDamage;
                    offenseLeft -= target.MinDamage;
                    continue;
                }

                // Otherwise the rest of the breakthrough goes here, and normal damage is either
                // the rest of the minimum or whatever offense remains.
                var newDamage = new DamageAssignment
                {
                    Card = target.Card,
                    BreakthroughDamage = breakthroughLeft,
                    NormalDamage = target.MinDamage < offenseLeft ? target.MinDamage - breakthroughLeft : offenseLeft - breakthroughLeft,
                };
                results.Add(newDamage);
                offenseLeft -= newDamage.NormalDamage + newDamage.BreakthroughDamage;
                breakthroughLeft = 0;
            }

            return results;
        }


        /// <summary>
        /// Identical to DoAssignDamageOpp apart from the log text.
        /// </summary>
        protected void DoAssignDamageCurr(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            view.GameController.ExecuteMove(new AssignDamageMove(GetValidDamage(cards)), false);

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "AssignDamageCurr finished");
            Pass();
        }

        protected void DoBlockOpp(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            if (!cardsPlayed)
            {
                cardsPlayed = true;
                // Playing a card ends this call without passing. Since cardsPlayed is now set, a
                // later call to this handler goes on to pass.
                if (PlayPowersAndEvents(cards))
                {
                    return;
                }
            }

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "BlockOpp finished");
            Pass();
        }

        protected void DoBlockCurr(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            if (!cardsPlayed)
            {
                cardsPlayed = true;
                if (PlayPowersAndEvents(cards))
                {
                    return;
                }
            }

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "BlockCurr finished");
            Pass();
        }

        protected void DoAttackOpp(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            if (!cardsPlayed)
            {
                cardsPlayed = true;
                if (PlayPowersAndEvents(cards))
                {
                    return;
                }
            }

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "AttackOpp finished");
            Pass();
        }

        protected void DoBlock(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            // Only the first card able to block is declared, and only once per pass cycle.
            var blocker = cards.FirstOrDefault(c => c.CanBlock);
            if (!blocked && blocker != null)
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "Declare blockers");
                blocked = true;
                view.GameController.ExecuteMove(new DeclareBlockersMove(new List<int> { blocker.Card.Id }, 0), false);
                return;
            }

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "Block finished");
            Pass();
        }

        protected void DoAttackCurrent(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            if (!cardsPlayed)
            {
                cardsPlayed = true;
                if (PlayPowersAndEvents(cards))
                {
                    return;
                }
            }

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "AttackCurrent finished");
            Pass();
        }

        /// <summary>
        /// Clears the per-pass flags; initiativePassed is left to the phase change.
        /// </summary>
        private void Reset()
        {
            cardsPlayed = false;
            attacked = false;
            blocked = false;
        }

        protected void DoMain(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            if (!cardsPlayed)
            {
                cardsPlayed = true;
                if (PlayPowersAndEvents(cards))
                {
                    return;
                }
            }

            // After any card play, the first card able to attack is declared as the only attacker,
            // once per pass cycle.
            var attacker = cards.FirstOrDefault(c => c.CanAttack);
            if (!attacked && attacker != null)
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "Declare attackers");
                attacked = true;
                view.GameController.ExecuteMove(new DeclareAttackersMove(new List<int> { attacker.Card.Id }, false), false);
                return;
            }

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "Main finished");
            Pass();
        }

        private bool PlayPowersAndEvents(IList<ActionCard> actionCards)
        {
            
            // Returns true when a move was sent, telling the caller to stop before passing.
            var card = actionCards.FirstOrDefault(c => c.CanPlay);
            if (card != null)
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "Play card");
                view.GameController.ExecuteMove(new PlayCardMove(card.Card.Id, null), false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as the other prompt handlers: at most one card play, then pass.
        /// </summary>
        protected void DoOppEndPhase(IList<ActionCard> cards)
        {
            if (initiativePassed)
            {
                return;
            }

            if (!cardsPlayed)
            {
                cardsPlayed = true;
                if (PlayPowersAndEvents(cards))
                {
                    return;
                }
            }

            QualeniaLogger.Log("{0} : {1}", GetType().Name, "Opp end finished");
            Pass();
        }

      

        /// <summary>
        /// Only logs; no move is sent.
        /// </summary>
        public void NullInput()
        {
            QualeniaLogger.Log("{0} : {1}", GetType().Name, "Null Input");
        }

        protected enum CardAction
        {
            Play,
            Attack,
            Block,
            UsePower
        }
    }
}
