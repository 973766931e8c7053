/*
 * Base for all target scorers. Callers get an evaluator from GetInstance by type name and call
 * Evaluate. Evaluate resolves the target id against the game state and sends players to
 * EvaluatePlayer and cards to EvaluateCard. Most subclasses throw NotSupportedException for the
 * target kind they do not score, so the type name must suit the target kind.
 */
using System;
using System.Collections.Generic;

namespace EpicServerCore
{
    public abstract class BaseTargetEvaluator
    {
        /// <summary>
        /// Static, so one dictionary is shared by every evaluator instance.
        /// </summary>
        private static Dictionary<string, int> _targetersCache = new Dictionary<string, int>();

        protected abstract int EvaluateCard(GameCard card, GameState state);
        protected abstract int EvaluatePlayer(GamePlayer player, GameState state);
        
        public int Evaluate(EffectTarget target, GameState state, bool winnersHp = false)
        {
            if (target.TargetType == TargetType.Player)
            {
                return EvaluatePlayer(state.GetPlayer(target.Id), state);
            }

            var card = state.GetCard<GameCard>(target.Id);

            // A card id that no longer resolves scores 0 and never reaches EvaluateCard.
            if (card == null)
            {
                return 0;
            }
            
            // With winnersHp set, the card must be a Champion, or the cast yields null. The result
            // of SetPosition(Expended) replaces the local card, so the subclass scores it as
            // expended.
            if (winnersHp)
            {
                card = (card as Champion).SetPosition(CardPosition.Expended);
            }
            
            return EvaluateCard(card, state);
        }

        /// <summary>
        /// Each call builds a new evaluator. The name must match a case exactly, and any other
        /// string throws an Exception that names it. "PutToPlay" gets a subclass of the Recover
        /// scorer.
        /// </summary>
        public static BaseTargetEvaluator GetInstance(string type)
        {
            switch (type)
            {
                case "BanishDiscard":
                    return new BanishDiscardTargetEvaluator();
                case "Banish":
                    return new BanishTargetEvaluator();
                case "Board":
                    return new BoardTargetEvaluator();
                case "BreakCombat":
                    return new BreakCombatTargetEvaluator();
                case "Buff":
                    return new BuffTargetEvaluator();
                case "Damage":
                    return new DamageTargetEvaluator();
                case "Discard":
                    return new DiscardTargetEvaluator();
                case "Erase":
                    return new EraseTargetEvaluator();
                case "Player":
                    return new PlayerTargetEvaluator();
                case "Recover":
                    return new RecoverTargetEvaluator();
                case "Recycle":
                    return new RecycleTargetEvaluator();
                case "Transform":
                    return new TransformTargetEvaluator();
                case "PutToPlay":
                    return new PutToPlayTargetEvaluator();
                default:
                    throw new Exception($"Can't find type {type} of BaseTargetEvaluator");
            }
        }
    }
}
