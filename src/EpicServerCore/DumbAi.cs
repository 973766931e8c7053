/*
 * Picks simple moves for an AI player and sends each one to the controller as it is chosen. When
 * effects are pending, it resolves the top one with minimal choices. Otherwise it acts on the
 * current phase: it plays the first playable card, declares the first possible attacker or
 * blocker, and then passes. The flags make each of these happen at most once before the next pass,
 * because each call makes only one move and the controller calls back for the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;

namespace EpicServerCore
{
    public class DumbAi
    {
        public DumbAi(IGameController controller)
        {
            // Every move the AI chooses goes to this controller, which is expected to call
            // TakeTurn again when the AI must act next.
            Controller = controller;
        }
        public IGameController Controller { get; set; }

        public void TakeTurn(GameContext gameContext)
        {
            //Resolve triggers
            if (gameContext.State.ResolvingTriggers)
            {
                // A copy of the queue is passed so ResolveTriggers works on a snapshot of the
                // pending effects.
                ResolveTriggers(gameContext, new List<EffectInfo>(gameContext.State.EffectsQueue));
                return;
            }
            PlayPhase(gameContext);
        }

        public void ResolveTriggers(GameContext gameContext, List<EffectInfo> effectContexts)
        {
            if (effectContexts == null) return;
            // Only the first effect is resolved per call, and First throws if the list is empty.
            var context = effectContexts.First(); //resolve top effect first
            if (context is TargetedEffectInfo)
            {
                var tet = (TargetedEffectInfo) context;
                // Picks the fewest targets allowed, in list order. For example, with three targets
                // and MinTargets of 1, only the first target is sent.
                var targets = tet.Targets.Take(tet.MinTargets).ToList();
                Controller.ExecuteMove(new ResolveTargetedEffectMove(tet.Id, targets));
            }
            else if (context is ChoiceEffectInfo)
            {
                var etci = (ChoiceEffectInfo) context;
                // Always takes choice 0.
                Controller.ExecuteMove(new ResolveChoiceEffectMove(etci.Id, 0));
            }
            else if (context is AssignDamageEffectInfo)
            {
                var ced = (AssignDamageEffectInfo) context;
                // Sends back the assignments the effect already holds, unchanged.
                Controller.ExecuteMove(new ResolveAssignDamageEffectMove(ced.Id, ced.Assignments));
            }
            else
            {
                Controller.ExecuteMove(new ResolveEffectMove(context.Id));
            }
        }

        //Track State to prevent duplicate queries
        bool cardsPlayed;
        /// <summary>
        /// Once set, each flag stays set until Pass calls Reset, which means it lasts across phase
        /// changes.
        /// </summary>
        bool attacked;
        bool blocked;
        bool damageAssigned;

        /// <summary>
        /// Each phase handler makes exactly one move per call. Any phase not listed throws, so a
        /// new phase needs a case here before the AI can act in it.
        /// </summary>
        public void PlayPhase(GameContext gameContext)
        {
             //parse cards
            switch (gameContext.State.Phase.Name)
            {
                case GamePhaseEnum.Cur_MainPhase:
                    DoMain(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Opp_EndPhase:
                    DoOppEndPhase(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Attack_Cur_Events:
                    DoAttackCurrent(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Attack_Opp_Events:
                    DoAttackOpp(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Block:
                    DoBlock(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Block_Cur_Events:
                    DoBlockCurr(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Block_Opp_Events:
                    DoBlockOpp(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Assign_Damage_Cur:
                    DoAssignDamageCurr(gameContext.GetActionCards(false, true), gameContext);
                    break;
                case GamePhaseEnum.Assign_Damage_Opp:
                    DoAssignDamageOpp(gameContext.GetActionCards(false, true), gameContext);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void DoAssignDamageOpp(IList<ActionCard> cards, GameContext gameContext)
        {
            QualeniaLogger.Log("{0} : {1}", GetType().Name, "AssignDamageOpp finished");
            Pass();
        }
        protected void DoAssignDamageCurr(IList<ActionCard> cards, GameContext gameContext)
        {
            QualeniaLogger.Log("{0} : {1}", GetType().Name, "AssignDamageCurr finished");
            Pass();
        }

        /// <summary>
        /// Splits the initiative player's damage over the cards that can take it, in list order,
        /// using breakthrough damage first. For example, with offense 5, breakthrough 2 and cards
        /// needing 1 and 3: the first card gets 1 breakthrough, leaving 1 breakthrough and 4
        /// normal. The second gets 1 breakthrough and 3 normal, leaving 0.
        /// </summary>
        List<DamageAssignment> GetValidDamage(IList<ActionCard> cards, GameContext gameContext)
        {
            var result = new List<DamageAssignment>();
            int normalDamageLeft = gameContext.State.InitiativePlayer.TotalOffense;
            int breakthroughDamageLeft = gameContext.State.InitiativePlayer.TotalBreakthrough;
            if (normalDamageLeft <= 0) return result;
            foreach (var actionCard in cards.Where(c => c.AssignDamageTarget))
            {
                if (normalDamageLeft <= 0) break;
                // A card that needs less than the remaining breakthrough takes it all as
                // breakthrough, and this also counts against the normal total.
                if (actionCard.MinDamage < breakthroughDamageLeft)
                {
                    result.Add(new DamageAssignment() { Card = actionCard.Card, BreakthroughDamage = actionCard.MinDamage });
                    breakthroughDamageLeft -= actionCard.MinDamage;
                    normalDamageLeft -= actionCard.MinDamage;
                    continue;
                }
                // Otherwise all remaining breakthrough goes on this card, plus normal damage
                // capped by what is left, and breakthrough is then used up for later cards.
                var assignment = new DamageAssignment() {Card = actionCard.Card, BreakthroughDamage = breakthroughDamageLeft, NormalDamage = actionCard.MinDamage < normalDamageLeft ? actionCard.MinDamage : normalDamageLeft - breakthroughDamageLeft};
                result.Add(assignment);
                normalDamageLeft -= assignment.NormalDamage + assignment.BreakthroughDamage;
                breakthroughDamageLeft = 0;
            }
            return result;
        }

        protected void DoBlockOpp(IList<ActionCard> cards, GameContext gameContext)
        {
            // The first call in this phase plays one card, and the next call passes, because
            // cardsPlayed is still set.
            if (!cardsPlayed && CanPlay(cards))
            {
                cardsPlayed = true;
                PlayPowersAndEvents(cards);
            }
            else
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "BlockOpp finished");
                Pass();
            }
        }
        protected void DoBlockCurr(IList<ActionCard> cards, GameContext gameContext)
        {
            if (!cardsPlayed && CanPlay(cards))
            {
                cardsPlayed = true;
                PlayPowersAndEvents(cards);
            }
            else
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "BlockCurr finished");
                Pass();
            }
        }
        protected void DoAttackOpp(IList<ActionCard> cards, GameContext gameContext)
        {
            if (!cardsPlayed && CanPlay(cards))
            {
                cardsPlayed = true;
                PlayPowersAndEvents(cards);
            }
            else
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "AttackOpp finished");
                Pass();
            }
        }
        protected void DoBlock(IList<ActionCard> cards, GameContext gameContext)
        {
            // Blocks with only the first card that can block, and only once before the next pass.
            var block = cards.FirstOrDefault(c => c.CanBlock);
            if (!blocked && block != null)
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "Declare blockers");
                blocked = true;
                Controller.ExecuteMove(new DeclareBlockersMove(new List<int>(){block.Card.Id}, 0));
            }
            else
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "Block finished");
                Pass();
            }
        }
        protected void DoAttackCurrent(IList<ActionCard> cards, GameContext gameContext)
        {
            if (!cardsPlayed && CanPlay(cards))
            {
                cardsPlayed = true;
                PlayPowersAndEvents(cards);
            }
            else
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "AttackCurrent finished");
                Pass();
            }
        }
        protected void DoOppEndPhase(IList<ActionCard> cards, GameContext gameContext)
        {
            if (!cardsPlayed && CanPlay(cards))
            {
                cardsPlayed = true;
                PlayPowersAndEvents(cards);
            }
            else
            {
                QualeniaLogger.Log("{0} : {1}", GetType().Name, "Opp end finished");
                Pass();
            }
        }

        void Pass()
        {
            // Flags are cleared before the pass, so the next phase starts with no actions taken.
            Reset();
            Controller.ExecuteMove(new PassMove());
        }

        void Reset()
        {
            cardsPlayed = false;
            attacked = false;
            blocked = false;
            damageAssigned = false;
        }

        /// <summary>
        /// Tried in order on successive calls: play one card, then declare the first card that can
        /// attack as the sole attacker, then pass.
        /// </summary>
        protected void DoMain(IList<ActionCard> cards, GameContext gameContext)
        {
            if (!cardsPlayed && CanPlay(cards))
            {
                cardsPlayed = true;
                PlayPowersAndEvents(cards);
            }
            else
            {
                var attacker = cards.FirstOrDefault(c => c.CanAttack);
                if (!attacked && attacker != null)
                {
                    QualeniaLogger.Log("{0} : {1}", GetType().Name, "Declare attackers");
                    attacked = true;
                    Controller.ExecuteMove(new DeclareAttackersMove(new List<int>(){attacker.Card.Id}));
                }
                else
                {
                    QualeniaLogger.Log("{0} : {1}", GetType().Name, "Main finished");
                    Pass();
                }
            }
        }

        /// <summary>
        /// Uses the same first-match test as PlayPowersAndEvents, so when this returns true a card
        /// is sure to be played.
        /// </summary>
        private bool CanPlay(IList<ActionCard> actionCards)
        {
            var playable = actionCards.FirstOrDefault(c => c.CanPlay);
            return playable != null;
        }

        void PlayPowersAndEvents(IList<ActionCard> actionCards)
        {
            var playable = actionCards.FirstOrDefault(c => c.CanPlay);
            if (playable != null)
            {
                // Plays the first playable card, passing null as the second argument.
                Controller.ExecuteMove(new PlayCardMove(playable.Card.Id, null));
            }
        }
    }
}
